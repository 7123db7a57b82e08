using System;
using System.Collections;
using GroupLab.Networking;

namespace CbModel
{
	/// <summary>
	/// A person of the community, stored at "/people/&lt;email&gt;" with the display name as value.
	/// Two Person objects with one key are equal.
	/// </summary>
	public class Person
	{
		protected SharedDictionary sd;
		protected MainModel mainModel;
		protected bool nameChangeActive;
		protected bool ownerContactActive;

		private string key;
		private Subscription nameChange;
		private Subscription onlineChange;
		private Subscription ownerContact;

		/// <summary>
		/// Writes the person's display name under the key made from email.
		/// </summary>
		public Person(SharedDictionary sd, MainModel mainModel, string email, string displayName)
		{
			this.sd = sd;
			this.mainModel = mainModel;
			this.key = "/people/" + email;
			sd[key] = displayName;
			InitPerson();
		}

		public Person(SharedDictionary sd, MainModel mainModel, string key)
		{
			this.sd = sd;
			this.mainModel = mainModel;
			this.key = key;
			InitPerson();
		}

		protected virtual void InitPerson()
		{
			nameChangeActive = false;
			ownerContactActive = false;
		}

		public string Key
		{
			get { return key; }
		}

		public string DisplayName
		{
			get { return sd[key] as string; }
		}

		/// <summary>
		/// "Online" while the person's transient online entry exists, else "Offline".
		/// </summary>
		public string Status
		{
			get { return sd.Contains(key + "/online") ? "Online" : "Offline"; }
		}

		public override string ToString()
		{
			return DisplayName;
		}

		public override bool Equals(object obj)
		{
			Person other = obj as Person;
			return other != null && other.Key == Key;
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}

		/// <summary>
		/// Watches the name, the online entry and, in contacts mode, the contact lists of this
		/// person that may hold the owner; Activated follows once they have reported.
		/// </summary>
		public virtual void Activate()
		{
			nameChange = MainModel.Subscribe(sd, key, null, new SubscriptionChangedEventHandler(nameChange_SubscriptionChanged));
			onlineChange = MainModel.Subscribe(sd, key + "/online", new SubscriptionEventHandler(onlineChange_Notified), null);
			if (mainModel.ContactsMode)
			{
				ownerContact = MainModel.Subscribe(sd, key + "/contactlist/?/contacts/?", new SubscriptionEventHandler(ownerContact_Notified), new SubscriptionChangedEventHandler(ownerContact_SubscriptionChanged));
			}
		}

		public virtual void DeActivate()
		{
			nameChange.Enabled = false;
			onlineChange.Enabled = false;
			if (ownerContact != null)
			{
				ownerContact.Enabled = false;
			}
		}

		protected virtual void CheckActive()
		{
			if (nameChangeActive && (ownerContactActive || !mainModel.ContactsMode))
			{
				OnActivated(new PersonEventArgs(this));
			}
		}

		/// <summary>
		/// The presence this person shows the owner: that of their contact list holding the owner,
		/// else their default presence.
		/// </summary>
		public Item GetPresenceForOwner()
		{
			string path = key + "/default_presence";
			foreach (SharedDictionary.Entry entry in (IEnumerable)sd[key + "/contactlist/?/contacts/?"])
			{
				if ((string)entry.Value == mainModel.Owner.Key)
				{
					path = entry.Path.Substring(0, entry.Path.LastIndexOf("/contacts/")) + "/presence";
				}
			}
			return new Item(sd, mainModel, path);
		}

		#region Events
		public event PersonEventHandler Activated;
		protected virtual void OnActivated(PersonEventArgs e)
		{
			if (Activated != null)
			{
				Activated(this, e);
			}
		}

		public event PersonEventHandler StatusChanged;
		public event PersonEventHandler PresenceChanged;
		#endregion

		private void nameChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			if (!nameChangeActive)
			{
				nameChangeActive = true;
				CheckActive();
			}
		}

		private void onlineChange_Notified(object sender, SubscriptionEventArgs e)
		{
			if (e.Reason != SubscriptionNotification.Change && StatusChanged != null)
			{
				StatusChanged(this, new PersonEventArgs(this));
			}
		}

		private void ownerContact_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			if (!ownerContactActive)
			{
				ownerContactActive = true;
				CheckActive();
			}
		}

		/// <summary>
		/// The owner joining or leaving one of this person's lists changes what they show the owner.
		/// </summary>
		private void ownerContact_Notified(object sender, SubscriptionEventArgs e)
		{
			string ownerKey = mainModel.Owner.Key;
			if ((ownerKey == (string)e.Value || ownerKey == (string)e.PreviousValue) && PresenceChanged != null)
			{
				PresenceChanged(this, new PersonEventArgs(this));
			}
		}
	}
}
