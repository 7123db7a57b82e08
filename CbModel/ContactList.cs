/*
 * Mirrors one contact list of the shared dictionary as Person objects and raises events as
 * contacts are added, removed, log in and log out. Activate starts a subscription on the contacts
 * pattern. Each added contact gets its own subscription on its default presence, stored in
 * loginChanges under the person key and disabled when the contact is removed. Person objects come
 * from mainModel.GetPerson, so membership checks compare the model's shared object for a key.
 */
using System;
using System.Collections;
using GroupLab.Networking;

namespace CbModel
{
	/// <summary>
	/// One of the owner's contact lists. Its presence Map {owner, type, name} lies at
	/// ".../contactlist/&lt;id&gt;/presence" and its contacts at ".../contactlist/&lt;id&gt;/contacts/&lt;id&gt;"
	/// (person keys). A contact is logged in while their default presence exists.
	/// </summary>
	public class ContactList
	{
		private SharedDictionary sd;
		private MainModel mainModel;
		private string path;
		private string listPath;
		private Item presence;
		private ArrayList contacts;
		private Hashtable loginChanges;
		private Subscription contactChange;

		public ContactList(SharedDictionary sd, MainModel mainModel, Owner owner, string path)
		{
			this.sd = sd;
			this.mainModel = mainModel;
			this.path = path;
			// Strips the trailing "/presence", e.g. ".../contactlist/L/presence" becomes
			// ".../contactlist/L"; a path without it makes Substring throw.
			listPath = path.Substring(0, path.LastIndexOf("/presence"));
			presence = new Item(sd, mainModel, path);
			contacts = new ArrayList();
			loginChanges = new Hashtable();
		}

		#region Properties
		public string Name
		{
			// Read from the shared map on each call, so a renamed list shows at once.
			get { return (string)((Map)sd[path])["name"]; }
		}

		/// <summary>
		/// The presence the owner shows the contacts of this list.
		/// </summary>
		public Item Presence
		{
			get { return presence; }
		}

		public ICollection Contacts
		{
			get { return contacts; }
		}
		#endregion

		#region Events
		public event ContactListEventHandler Activated;
		public event PersonEventHandler ContactAdded;
		public event PersonEventHandler ContactRemoved;
		public event PersonEventHandler ContactLoggedIn;
		public event PersonEventHandler ContactLoggedOut;
		#endregion

		public bool IsContact(Person person)
		{
			return contacts.Contains(person);
		}

		public void AddContact(Person person)
		{
			// Each call writes an entry under a fresh GUID, so adding a person twice stores two
			// entries, while contactChange_Notified keeps that person only once in contacts.
			sd[listPath + "/contacts/" + Guid.NewGuid().ToString()] = person.Key;
		}

		public void RemoveContact(Person person)
		{
			// Every entry holding the person's key is removed, duplicates included.
			foreach (SharedDictionary.Entry entry in (IEnumerable)sd[listPath + "/contacts/?"])
			{
				if ((string)entry.Value == person.Key)
				{
					sd.Remove(entry.Path);
				}
			}
		}

		/// <summary>
		/// Watches the contacts; Activated follows once those already there were added.
		/// </summary>
		public void Activate()
		{
			contactChange = MainModel.Subscribe(sd, listPath + "/contacts/?", new SubscriptionEventHandler(contactChange_Notified), new SubscriptionChangedEventHandler(contactChange_SubscriptionChanged));
		}

		private void Raise(PersonEventHandler handler, Person person)
		{
			if (handler != null)
			{
				handler(this, new PersonEventArgs(person));
			}
		}

		private void contactChange_Notified(object sender, SubscriptionEventArgs e)
		{
			if (e.Reason == SubscriptionNotification.Add)
			{
				Person contact = mainModel.GetPerson((string)e.Value);
				if (!contacts.Contains(contact))
				{
					contacts.Add(contact);
					Raise(ContactAdded, contact);
					// Reports a contact already logged in as soon as the subscription starts.
					loginChanges[contact.Key] = MainModel.Subscribe(sd, contact.Key + "/default_presence", new SubscriptionEventHandler(loginChange_Notified), null);
				}
			}
			else if (e.Reason == SubscriptionNotification.Remove)
			{
				// On removal the contact's key comes from PreviousValue, the value the entry held.
				Person contact = mainModel.GetPerson((string)e.PreviousValue);
				if (contacts.Contains(contact))
				{
					((Subscription)loginChanges[contact.Key]).Enabled = false;
					loginChanges.Remove(contact.Key);
					if (sd.Contains(contact.Key + "/default_presence"))
					{
						Raise(ContactLoggedOut, contact);
					}
					contacts.Remove(contact);
					Raise(ContactRemoved, contact);
				}
			}
		}

		private void contactChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			if (Activated != null)
			{
				Activated(this, new ContactListEventArgs(this));
			}
		}

		private void loginChange_Notified(object sender, SubscriptionEventArgs e)
		{
			// The person key is the path minus its suffix: "K/default_presence" gives "K".
			Person contact = mainModel.GetPerson(e.Path.Substring(0, e.Path.LastIndexOf("/default_presence")));
			if (e.Reason == SubscriptionNotification.Add)
			{
				Raise(ContactLoggedIn, contact);
			}
			else if (e.Reason == SubscriptionNotification.Remove)
			{
				Raise(ContactLoggedOut, contact);
			}
		}
	}
}
