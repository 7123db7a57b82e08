using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GroupLab.Networking;
using SideItem;

namespace CbModel
{
	/// <summary>
	/// The model of the bar: the connection to the shared dictionary, the owner logged in through
	/// it, and the people, places and item types of the community.
	/// </summary>
	public class MainModel : Component
	{
		private static Random random = new Random();

		private SharedDictionary sd;
		private ISynchronizeInvoke synchronizingObject;
		private Owner owner;
		private Hashtable people;
		private Hashtable itemTypes;
		private bool contactsMode, logSD, eventQuestions;
		private string email, displayName, initials, serverName;

		public MainModel(IContainer container)
		{
			container.Add(this);
			people = new Hashtable();
			contactsMode = Setting("ContactsMode");
			logSD = Setting("LogSD");
			eventQuestions = Setting("EventQuestions");
		}

		/// <summary>
		/// A switch of the program's appSettings; off unless set to "true".
		/// </summary>
		private static bool Setting(string name)
		{
			return "true".Equals(ConfigurationManager.AppSettings[name], StringComparison.OrdinalIgnoreCase);
		}

		#region Properties
		/// <summary>
		/// The control on whose thread the model's events are raised.
		/// </summary>
		public ISynchronizeInvoke SynchronizingObject
		{
			get { return synchronizingObject; }
			set { synchronizingObject = value; }
		}

		public bool ContactsMode
		{
			get { return contactsMode; }
		}

		public bool isLogSD
		{
			get { return logSD; }
		}

		public bool isEventQuestions
		{
			get { return eventQuestions; }
		}

		public Owner Owner
		{
			get { return owner; }
		}

		/// <summary>
		/// Every person of the community, the Owner object itself among them.
		/// </summary>
		public ICollection People
		{
			get { return people.Values; }
		}

		/// <summary>
		/// The names of the item plug-ins found beside the program.
		/// </summary>
		public ICollection ItemTypes
		{
			get { return ItemTypeTable.Keys; }
		}

		private Hashtable ItemTypeTable
		{
			get
			{
				if (itemTypes == null)
				{
					itemTypes = new Hashtable();
					foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
					{
						try
						{
							foreach (Type type in Assembly.LoadFrom(file).GetTypes())
							{
								foreach (ItemNameAttribute name in type.GetCustomAttributes(typeof(ItemNameAttribute), false))
								{
									itemTypes[name.Name] = type;
								}
							}
						}
						catch (Exception)
						{
							// not an assembly that can hold item plug-ins
						}
					}
				}
				return itemTypes;
			}
		}
		#endregion

		#region Events
		public event EventHandler Started;
		public event EventHandler Stopped;
		public event PlaceEventHandler PlaceAdded;
		public event PlaceEventHandler PlaceRemoved;

		protected virtual void OnStopped(EventArgs e)
		{
			if (Stopped != null)
			{
				Stopped(this, e);
			}
		}
		#endregion

		/// <summary>
		/// Shows the login dialog and keeps what it holds for Start.
		/// </summary>
		public DialogResult PromptForLogin()
		{
			PromptForLoginForm form = new PromptForLoginForm();
			DialogResult result = form.ShowDialog();
			email = form.Email;
			displayName = form.DisplayName;
			initials = form.Initials;
			serverName = form.ServerName;
			form.Dispose();
			return result;
		}

		/// <summary>
		/// Connects to the server and activates the owner; Started comes before the owner
		/// activates, so that the owner's place and contact list events find their listeners,
		/// and Stopped when no server answers.
		/// </summary>
		public void Start()
		{
			sd = new SharedDictionary();
			sd.Url = serverName;
			sd.SynchronizingObject = synchronizingObject;
			sd.ConnectionLost += new EventHandler(sd_ConnectionLost);
			try
			{
				sd.Open();
			}
			catch (Exception)
			{
				sd = null;
				OnStopped(EventArgs.Empty);
				return;
			}
			people = new Hashtable();
			owner = new Owner(sd, this, email, displayName);
			owner.Initials = initials;
			people[owner.Key] = owner;
			if (Started != null)
			{
				Started(this, EventArgs.Empty);
			}
			Subscribe(sd, "/people/?", new SubscriptionEventHandler(people_Notified), null);
			Subscribe(sd, "/places/?", new SubscriptionEventHandler(places_Notified), null);
			owner.Activate();
		}

		/// <summary>
		/// Closes the connection; the server then takes this owner offline.
		/// </summary>
		public void Stop()
		{
			if (sd != null)
			{
				sd.Close();
				sd = null;
				OnStopped(EventArgs.Empty);
			}
		}

		public void CreatePlace(string name)
		{
			string key = "/places/" + Guid.NewGuid().ToString();
			Map colour = new Map();
			colour["red"] = random.Next(128, 256);
			colour["green"] = random.Next(128, 256);
			colour["blue"] = random.Next(128, 256);
			sd[key + "/colour"] = colour;
			sd[key] = name;
		}

		/// <summary>
		/// The one Person object of the model for key, made and activated when first asked for.
		/// </summary>
		internal Person GetPerson(string key)
		{
			Person person = people[key] as Person;
			if (person == null)
			{
				person = new Person(sd, this, key);
				people[key] = person;
				person.Activate();
			}
			return person;
		}

		/// <summary>
		/// A new instance of the item plug-in named type; Presence is built in.
		/// </summary>
		internal IItem NewItem(string type)
		{
			if (type == "Presence")
			{
				return new Presence();
			}
			return (IItem)Activator.CreateInstance((Type)ItemTypeTable[type]);
		}

		/// <summary>
		/// Appends one study log entry to the log vector of the shared dictionary.
		/// </summary>
		internal void Log(string action, string target, object value)
		{
			Map entry = new Map();
			entry["action"] = action;
			entry["person"] = owner.Key;
			entry["name"] = owner.DisplayName;
			entry["target"] = target;
			entry["value"] = value;
			entry["time"] = DateTime.Now.ToString("o");
			// Nothing is recorded once the connection is closed.
			if (sd != null)
			{
				sd["/log#-0"] = entry;
			}
		}

		/// <summary>
		/// A live subscription to pattern with the given handlers (either may be null).
		/// </summary>
		internal static Subscription Subscribe(SharedDictionary sd, string pattern, SubscriptionEventHandler notified, SubscriptionChangedEventHandler changed)
		{
			Subscription subscription = new Subscription();
			subscription.BeginInit();
			subscription.Dictionary = sd;
			subscription.Pattern = pattern;
			if (notified != null)
			{
				subscription.Notified += notified;
			}
			if (changed != null)
			{
				subscription.SubscriptionChanged += changed;
			}
			subscription.EndInit();
			return subscription;
		}

		private void people_Notified(object sender, SubscriptionEventArgs e)
		{
			if (e.Reason == SubscriptionNotification.Add)
			{
				GetPerson(e.Path);
			}
			else if (e.Reason == SubscriptionNotification.Remove)
			{
				people.Remove(e.Path);
			}
		}

		private void places_Notified(object sender, SubscriptionEventArgs e)
		{
			PlaceEventArgs placeEvent = new PlaceEventArgs(new Place(sd, this, e.Path));
			if (e.Reason == SubscriptionNotification.Add && PlaceAdded != null)
			{
				PlaceAdded(this, placeEvent);
			}
			else if (e.Reason == SubscriptionNotification.Remove && PlaceRemoved != null)
			{
				PlaceRemoved(this, placeEvent);
			}
		}

		private void sd_ConnectionLost(object sender, EventArgs e)
		{
			sd = null;
			OnStopped(EventArgs.Empty);
		}
	}
}
