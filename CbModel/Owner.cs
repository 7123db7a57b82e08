/*
 * Models the local user in a shared dictionary. It watches place membership entries and invitation
 * entries, and in contacts mode also its own contact lists and default presence entry, turning
 * their notifications into events on the owner. Activate creates one Subscription per watched
 * pattern. The first SubscriptionChanged of each sets a flag (for default presence, its first
 * Notified does), and CheckActive raises Activated once every needed flag is set, together with
 * the base class flags. Places and contact lists found through notifications are activated in
 * turn, and SubscribedPlace, InvitedPlace and ContactListAdded are raised only when those objects
 * report Activated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GroupLab.Networking;

namespace CbModel
{
	public class Owner : Person
	{
		/// <summary>
		/// Each ...Active flag records that its subscription has reported at least once;
		/// CheckActive reads these flags and DeActivate clears them.
		/// </summary>
		private bool subscriptionChangeActive;
		private Subscription subscriptionChange;

		private Subscription contactListChange;
		private bool contactListChangeActive;

		private Subscription invitationChange;
		private bool				invitationChangeActive;

		private Subscription defaultPresence;
		private bool defaultPresenceActive;
		/// <summary>
		/// Item for the default presence path, rebuilt on every default presence notification.
		/// </summary>
		private Item defaultPresenceItem;

		/// <summary>
		/// Keys of places whose membership entry names this owner and whose Place has finished
		/// activating; IsSubscribed reads this list.
		/// </summary>
		private ArrayList subscribedPlaceKeys;
		/// <summary>
		/// Full notification path of each contact list, ending in /presence, mapped to its
		/// ContactList.
		/// </summary>
		private Hashtable contactLists;
		/// <summary>
		/// Place key mapped to the invitation path string until that place activates, then to an
		/// Item built for that path.
		/// </summary>
		private Hashtable invitations;

		public Owner(SharedDictionary sd, MainModel mainModel, string email, string displayName) : base(sd, mainModel, email, displayName)
		{
		}

		public Owner(SharedDictionary sd, MainModel mainModel, string key) : base(sd, mainModel, key)
		{
		}


		protected override void InitPerson()
		{
			base.InitPerson();
			subscribedPlaceKeys = new ArrayList();
			contactLists = new Hashtable();
			invitations = new Hashtable();
			subscriptionChangeActive = false;
			contactListChangeActive = false;
			defaultPresenceActive = false;

			sd[Key+"/online"] = "online";   // not really a Map... but needs to be transient
			// The companion .transient entry holds this dictionary's Id, the same marking used for
			// the default presence entry.
			sd[Key+"/online.transient"] = sd.Id;
		}

		

		public bool IsInvited(Place place)
		{
			// True from the first invitation notification, even before the place has activated and
			// before Invitation returns an Item.
			return invitations.Contains(place.Key);
		}
		
		public override bool Equals(object obj)
		{
			// Equality compares only hash codes, which come from Key, so two Owner objects built
			// for the same key are equal.
			return obj != null && this.GetHashCode() == obj.GetHashCode();
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}


		public override void Activate()
		{
			base.Activate();

			// Handlers and Pattern are set before Dictionary and EndInit, so they are wired before
			// the subscription is attached to the dictionary.
			subscriptionChange = new Subscription();
			subscriptionChange.BeginInit();
			subscriptionChange.Notified += new SubscriptionEventHandler(subscriptionChange_Notified);
			subscriptionChange.SubscriptionChanged += new SubscriptionChangedEventHandler(subscriptionChange_SubscriptionChanged);
			subscriptionChange.Pattern = "/places/?/member/?";
			subscriptionChange.Enabled = true;
			subscriptionChange.Dictionary = sd;
			subscriptionChange.EndInit();

			// The contact list and default presence subscriptions exist only in contacts mode;
			// outside it CheckActive does not wait for them and DeActivate does not touch them.
			if(mainModel.ContactsMode)
			{
				contactListChange = new Subscription();
				contactListChange.BeginInit();
				contactListChange.Notified += new SubscriptionEventHandler(contactListChange_Notified);
				contactListChange.SubscriptionChanged += new SubscriptionChangedEventHandler(contactListChange_SubscriptionChanged);
				contactListChange.Pattern = Key+"/contactlist/?/?";
				contactListChange.Enabled = true;
				contactListChange.Dictionary = sd;
				contactListChange.EndInit();
			}
			invitationChange = new Subscription();
			invitationChange.BeginInit();
			invitationChange.Notified += new SubscriptionEventHandler(invitationChange_Notified);
			invitationChange.SubscriptionChanged += new SubscriptionChangedEventHandler(invitationChange_SubscriptionChanged);
			invitationChange.Pattern = "/places/?/invited/?";
			invitationChange.Enabled = true;
			invitationChange.Dictionary = sd;
			invitationChange.EndInit();

			if(mainModel.ContactsMode)
			{
				defaultPresence = new Subscription();
				defaultPresence.BeginInit();
				defaultPresence.SubscriptionChanged += new SubscriptionChangedEventHandler(defaultPresence_SubscriptionChanged);
				defaultPresence.Notified += new SubscriptionEventHandler(defaultPresence_Notified);
				defaultPresence.Pattern = Key + "/default_presence";
				defaultPresence.Enabled = true;
				defaultPresence.Dictionary = sd;
				defaultPresence.EndInit();
			}
		}

		public override void DeActivate()
		{
			// Activate must have run first, since the subscriptions disabled below are created
			// there.
			base.DeActivate();
			// Every subscription Activate made is disabled, so a later Activate starts them anew.
			subscriptionChangeActive = false;
			subscriptionChange.Enabled = false;
			invitationChangeActive = false;
			invitationChange.Enabled = false;
			if(mainModel.ContactsMode)
			{
				contactListChangeActive = false;
				contactListChange.Enabled = false;
				defaultPresenceActive = false;
				defaultPresence.Enabled = false;
			}
		}

		public void SubscribePlace(Place place)
		{
			// The fresh GUID segment makes the entry match "/places/?/member/?", and its value is
			// this owner's Key, which is how subscriptionChange_Notified recognises it. For
			// example, place key "/places/abc" gives "/places/abc/member/<guid>".
			string subscriptionKey = place.Key+"/member/"+Guid.NewGuid().ToString();
			sd[subscriptionKey] = Key;
			sd[subscriptionKey+"/focus"] = 100;
		}

		public void UnsubscribePlace(Place place)
		{
			// This owner's tables change only in subscriptionChange_Notified, not here.
			place.Unsubscribe(this);
		}

		public Item Invitation(Place place)
		{
			// Null when the place is not invited or has not yet activated, because the entry is
			// then a path string and the cast to Item fails.
			return invitations[place.Key] as Item;
		}

		#region Events

		public event PlaceEventHandler SubscribedPlace;
		/// <summary>
		/// Each On... method checks for subscribers before raising, since invoking an event with no
		/// handlers would throw.
		/// </summary>
		protected virtual void OnSubscribedPlace(PlaceEventArgs e)
		{
			if (SubscribedPlace != null)
			{
				SubscribedPlace(this, e);
			}
		}

		public event PlaceEventHandler UnsubscribedPlace;
		protected virtual void OnUnsubscribedPlace(PlaceEventArgs e)
		{
			if (UnsubscribedPlace != null)
			{
				UnsubscribedPlace(this, e);
			}
		}

		public event PlaceEventHandler InvitedPlace;
		protected virtual void OnInvitedPlace(PlaceEventArgs e)
		{
			if (InvitedPlace != null)
			{
				InvitedPlace(this, e);
			}
		}

		public event PlaceEventHandler UninvitedPlace;
		protected virtual void OnUninvitedPlace(PlaceEventArgs e)
		{
			if (UninvitedPlace != null)
			{
				UninvitedPlace(this, e);
			}
		}

		public event ContactListEventHandler ContactListAdded;
		protected virtual void OnContactListAdded(ContactListEventArgs e)
		{
			if (ContactListAdded != null)
			{
				ContactListAdded(this, e);
			}
		}

		public event ContactListEventHandler ContactListRemoved;
		protected virtual void OnContactListRemoved(ContactListEventArgs e)
		{
			if (ContactListRemoved != null)
			{
				ContactListRemoved(this, e);
			}
		}
		#endregion

        /// <summary>
        /// Raises Activated only when the subscription, name and invitation flags are all set and,
        /// in contacts mode, the owner contact, contact list and default presence flags too.
        /// </summary>
        protected override void CheckActive()
        {
            if (subscriptionChangeActive && nameChangeActive && invitationChangeActive)
            {
                if ((ownerContactActive && contactListChangeActive && defaultPresenceActive) || !mainModel.ContactsMode)
                { 
                    OnActivated(new PersonEventArgs(this));
                }
            }
        }
		
        /* *****************************************************************************
		 * Subscriptions/memberships
		 * *****************************************************************************/ 
		/// <summary>
		/// A subscription notification has been published, or includes information about
		/// the list of places in which the user is subscribed.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		private void subscriptionChange_Notified(object sender, SubscriptionEventArgs e)
		{
			// && binds tighter than ||, so a deleted entry matches when its previous value was
			// this Key, and any other entry matches when its current value is this Key.
			if (e.Value == null && (string)e.PreviousValue == this.Key || (string)e.Value == this.Key)
			{
				// Example: path "/places/abc/member/123" gives index 11 and place key
				// "/places/abc".
				int index = e.Path.LastIndexOf("/member");
				string placeKey = e.Path.Substring(0, index);
				// A new Place is built for each notification; for Deleted it is never activated
				// and only carries the key into the event.
				Place place = new Place(sd, mainModel, placeKey);

				if (SubscriptionNotification.New == e.Reason)
				{
					place.Activated += new PlaceEventHandler(subscribedPlace_Activated);
					place.Activate();
				}
				else if (SubscriptionNotification.Deleted == e.Reason)
				{
					subscribedPlaceKeys.Remove(place.Key);
                    PlaceEventArgs eventArgs = new PlaceEventArgs(place);
                    OnUnsubscribedPlace(eventArgs);
				}
			}
		}

        /// <summary>
        /// The place that the user is a member of has been activated.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void subscribedPlace_Activated(object sender, PlaceEventArgs e)
        {
            // Keeps SubscribedPlace from being raised twice for the same key, for example when two
            // membership entries name the same place.
            if (!subscribedPlaceKeys.Contains(e.Place.Key))
            {
                subscribedPlaceKeys.Add(e.Place.Key);
                OnSubscribedPlace(e);
            }
        }

        /// <summary>
        /// An invited place has been activated.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void invitedPlace_Activated(object sender, PlaceEventArgs e)
        {
            // Until activation, the invitations entry holds the invitation path as a string. Here
            // it is replaced by an Item built from that path, so Invitation() returns null until
            // the place has activated. An invitation deleted in the meantime is gone.
            if (!(invitations[e.Place.Key] is string))
            {
                return;
            }
            Item invitationItem = new Item(sd, mainModel, invitations[e.Place.Key] as string);
            invitations[e.Place.Key] = invitationItem;
            OnInvitedPlace(e);
        }

		private void subscriptionChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			// Only the first SubscriptionChanged counts, so later changes do not re-run
			// CheckActive.
			if (!subscriptionChangeActive)
			{
				subscriptionChangeActive = true;
				CheckActive();
			}
		}

		public bool IsSubscribed(Place place)
		{
			return subscribedPlaceKeys.Contains(place.Key);
		}

        /* *****************************************************************************
		 * Contact Lists 
		 * *****************************************************************************/ 
        public void CreateContactList(string name)
		{
			// The map is stored under a fresh GUID and "/presence", a path that matches
			// Key+"/contactlist/?/?", so contactListChange_Notified then creates and activates the
			// ContactList.
			Map presence = new Map();
			presence["owner"] = Key;
			presence["type"] = "Presence";
			presence["name"] = name;

			sd[Key+"/contactlist/"+Guid.NewGuid().ToString()+"/presence"] = presence;
		}

		private void contactListChange_Notified(object sender, SubscriptionEventArgs e)
		{
			// A list already known, seen again when the owner is activated anew, is kept.
			if (SubscriptionNotification.New == e.Reason && !contactLists.Contains(e.Path))
			{
				ContactList contacts = new ContactList(sd, mainModel, this, e.Path);
				contactLists.Add(e.Path, contacts);
				contacts.Activated += new ContactListEventHandler(contacts_Activated);
				contacts.Activate();
			}
			else if (SubscriptionNotification.Deleted == e.Reason)
			{
				// The lookup uses the same full path as the add; a path never added yields null,
				// which is passed on in the event.
				ContactList contacts = (ContactList) contactLists[e.Path];
				contactLists.Remove(e.Path);
				
				ContactListEventArgs contactListEvent = new ContactListEventArgs(contacts);
				OnContactListRemoved(contactListEvent);
			}
		}

		private void contactListChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			if (!contactListChangeActive)
			{
				contactListChangeActive = true;
				CheckActive();
			}
		}

		private void contacts_Activated(object sender, ContactListEventArgs e)
		{
			// New arguments are built so that this owner, not the list, is the sender of
			// ContactListAdded.
			ContactListEventArgs contactListEvent = new ContactListEventArgs(e.ContactList);
			OnContactListAdded(contactListEvent);
		}

        /* *****************************************************************************
		 * Invitations 
		 * *****************************************************************************/ 
		private void invitationChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			if (!invitationChangeActive)
			{
				invitationChangeActive = true;
				CheckActive();
			}
		}

		/// <summary>
		/// An invitation notification has been published, or an invitation item modified.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		private void invitationChange_Notified(object sender, SubscriptionEventArgs e)
		{
			// We should only see this notification if it is supposed to involve us.
			// We will get two values the first time, but we only care about the one with a value
			// that refers to us.
			Map invitationMap = null;
			// A deletion carries no current value, so the invitee check falls back to the previous
			// map.
			if (e.Value == null)
			{
				invitationMap = e.PreviousValue as Map;
			}
			else
			{
				invitationMap = e.Value as Map;
			}

			if(invitationMap != null 
				&& invitationMap.Contains("invitee") 
				&& (invitationMap["invitee"] as string) == this.Key)
			{
				// The place key is found as for memberships: "/places/abc/invited/9" gives
				// "/places/abc".
				int index = e.Path.LastIndexOf("/invited");
				string placeKey = e.Path.Substring(0, index);
				Place place = new Place(sd, mainModel, placeKey);

				// A place already invited, for example by a second invitation entry for this owner,
				// is not added again.
				if (SubscriptionNotification.New == e.Reason && !invitations.Contains(place.Key))
				{
					invitations.Add(place.Key, e.Path);
					place.Activated += new PlaceEventHandler(invitedPlace_Activated);
					place.Activate();
				}
				else if (SubscriptionNotification.Deleted == e.Reason)
				{
					// Removal works whether the entry is still a path string or already an Item;
					// if the place activates later, invitedPlace_Activated finds no string and
					// returns.
					invitations.Remove(place.Key);
                    PlaceEventArgs eventArgs = new PlaceEventArgs(place);
                    OnUninvitedPlace(eventArgs);
				}
			}
		}
		
        /* *****************************************************************************
		 * Default Presence 
		 * *****************************************************************************/ 
		private void defaultPresence_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			// Runs on every SubscriptionChanged and writes a fresh presence map with an empty
			// place over any existing one. The written key matches this subscription's pattern, so
			// its notification reaches defaultPresence_Notified, which sets the flag.
			Map presence = new Map();
			presence["type"] = "Presence";
			presence["owner"] = this.Key;
			presence["place"] = string.Empty;
			
			// Create an associated "presence" map
			sd[Key + "/default_presence"] = presence;
			sd[Key + "/default_presence.transient"] = sd.Id;
		}

		private void defaultPresence_Notified(object sender, SubscriptionEventArgs e)
		{
			// The flag is set here rather than on SubscriptionChanged, so activation waits until
			// the default presence entry itself has been seen.
			defaultPresenceItem = new Item(sd, mainModel, e.Path);
			if (!defaultPresenceActive)
			{
				defaultPresenceActive = true;
				CheckActive();
			}
		}

		public string Initials
		{
			set
			{
				string str = value;
				// Only the first two characters are kept, so "Bob" becomes "Bo"; a null value
				// throws on Length.
				if (str.Length > 2) 
				{
					str = str.Substring(0, 2);
				}

				Map info = new Map();
				// Starting from the stored map keeps existing info fields, and writing the map
				// back stores the change in the dictionary.
				if (sd.Contains(Key+"/info"))
				{
					info = (Map)sd[Key+"/info"];
				}
				info["initials"] = str;
				sd[Key+"/info"] = info;
			}
		}
		
	}

	#region Event Arg classes
	/// <summary>
	/// Carries the Person that an Activated event refers to; Owner passes itself from CheckActive.
	/// </summary>
	public class PersonEventArgs
	{
		private Person person;
		
		public PersonEventArgs(Person person)
		{
			this.person = person;
		}

		public Person Person
		{
			get {return person;}
		}
	}
	#endregion
}
