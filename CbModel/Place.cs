using System;
using System.Collections;
using System.Drawing;
using GroupLab.Networking;

namespace CbModel
{
	/// <summary>
	/// A place of the community, stored at "/places/&lt;id&gt;" with its name as value; its colour,
	/// members ("member/&lt;id&gt;" = person key, with their "focus") and items ("items/&lt;id&gt;")
	/// lie below. Two Place objects with one key are equal.
	/// </summary>
	public class Place
	{
		private SharedDictionary sd;
		private MainModel mainModel;
		private string key;
		private ArrayList items;
		private Subscription itemChange;
		private Subscription memberChange;

		public Place(SharedDictionary sd, MainModel mainModel, string key)
		{
			this.sd = sd;
			this.mainModel = mainModel;
			this.key = key;
			items = new ArrayList();
		}

		#region Properties
		public string Key
		{
			get { return key; }
		}

		public string Name
		{
			get { return sd[key] as string; }
		}

		public override string ToString()
		{
			return Name;
		}

		public override bool Equals(object obj)
		{
			Place other = obj as Place;
			return other != null && other.Key == Key;
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}

		/// <summary>
		/// The place's colour scheme; powder blue for a place without a colour.
		/// </summary>
		public ColourGenerator.ColourGenerator Colour
		{
			get
			{
				Map colour = sd[key + "/colour"] as Map;
				if (colour == null)
				{
					return new ColourGenerator.ColourGenerator(Color.PowderBlue);
				}
				return new ColourGenerator.ColourGenerator(Color.FromArgb((int)colour["red"], (int)colour["green"], (int)colour["blue"]));
			}
		}

		/// <summary>
		/// The focus the owner gives this place (5..100), kept with the owner's membership; 100
		/// when there is none.
		/// </summary>
		public int Focus
		{
			get
			{
				foreach (string member in Memberships(mainModel.Owner.Key))
				{
					object focus = sd[member + "/focus"];
					if (focus is int)
					{
						return (int)focus;
					}
				}
				return 100;
			}
			set
			{
				foreach (string member in Memberships(mainModel.Owner.Key))
				{
					sd[member + "/focus"] = value;
				}
				if (FocusChanged != null)
				{
					FocusChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The items of an activated place.
		/// </summary>
		public ICollection Items
		{
			get { return items; }
		}

		/// <summary>
		/// The members, each once.
		/// </summary>
		public ICollection People
		{
			get
			{
				ArrayList people = new ArrayList();
				foreach (SharedDictionary.Entry entry in (IEnumerable)sd[key + "/member/?"])
				{
					Person person = mainModel.GetPerson((string)entry.Value);
					if (!people.Contains(person))
					{
						people.Add(person);
					}
				}
				return people;
			}
		}

		public int NumPeople
		{
			get { return People.Count; }
		}
		#endregion

		#region Events
		public event PlaceEventHandler Activated;
		public event EventHandler FocusChanged;
		public event ItemEventHandler ItemAdded;
		public event ItemEventHandler ItemRemoved;
		public event PersonEventHandler PersonSubscribed;
		public event PersonEventHandler PersonUnsubscribed;
		#endregion

		/// <summary>
		/// Watches the items and members; Activated follows once both have reported.
		/// </summary>
		public void Activate()
		{
			itemChange = MainModel.Subscribe(sd, key + "/items/?", new SubscriptionEventHandler(itemChange_Notified), null);
			// The server answers subscriptions in order, so the member subscription reports last.
			memberChange = MainModel.Subscribe(sd, key + "/member/?", new SubscriptionEventHandler(memberChange_Notified), new SubscriptionChangedEventHandler(memberChange_SubscriptionChanged));
		}

		/// <summary>
		/// Posts a new item of type into the place. The owner has one Presence item in a place:
		/// asking for another does nothing.
		/// </summary>
		public void CreateItem(string type)
		{
			string owner = mainModel.Owner.Key;
			if (type == "Presence" && PresenceItems(owner).Count > 0)
			{
				return;
			}
			Map item = new Map();
			item["type"] = type;
			item["owner"] = owner;
			item["place"] = key;
			sd[key + "/items/" + Guid.NewGuid().ToString()] = item;
		}

		/// <summary>
		/// Removes the place and everything in it.
		/// </summary>
		public void Delete()
		{
			sd.Remove(key);
		}

		/// <summary>
		/// Takes person out of the place, with their presence there.
		/// </summary>
		public void Unsubscribe(Person person)
		{
			foreach (string path in PresenceItems(person.Key))
			{
				sd.Remove(path);
			}
			foreach (string member in Memberships(person.Key))
			{
				sd.Remove(member);
			}
		}

		private ArrayList Memberships(string personKey)
		{
			ArrayList memberships = new ArrayList();
			foreach (SharedDictionary.Entry entry in (IEnumerable)sd[key + "/member/?"])
			{
				if ((string)entry.Value == personKey)
				{
					memberships.Add(entry.Path);
				}
			}
			return memberships;
		}

		private ArrayList PresenceItems(string personKey)
		{
			ArrayList paths = new ArrayList();
			foreach (SharedDictionary.Entry entry in (IEnumerable)sd[key + "/items/?"])
			{
				Map item = entry.Value as Map;
				if (item != null && (string)item["type"] == "Presence" && (string)item["owner"] == personKey)
				{
					paths.Add(entry.Path);
				}
			}
			return paths;
		}

		#region Logging
		public void logPlaceToolTipDisplay()
		{
			mainModel.Log("PlaceTooltipDisplay", key, null);
		}

		public void logPlaceToolTipDispose()
		{
			mainModel.Log("PlaceTooltipDispose", key, null);
		}

		public void logPlaceSeparateDisplay()
		{
			mainModel.Log("PlaceSeparateDisplay", key, null);
		}

		public void logPlaceSeparateClose()
		{
			mainModel.Log("PlaceSeparateClose", key, null);
		}

		public void logPlaceFocus(int focus)
		{
			mainModel.Log("PlaceFocus", key, focus);
		}

		public void createItem_btnClick(string type, string userKey, string userName)
		{
			mainModel.Log("CreateItem", key, type);
		}
		#endregion

		private void itemChange_Notified(object sender, SubscriptionEventArgs e)
		{
			if (e.Reason == SubscriptionNotification.Add)
			{
				Item item = new Item(sd, mainModel, e.Path, (Map)e.Value);
				items.Add(item);
				if (ItemAdded != null)
				{
					ItemAdded(this, new ItemEventArgs(item));
				}
			}
			else if (e.Reason == SubscriptionNotification.Remove)
			{
				foreach (Item item in items)
				{
					if (item.Path == e.Path)
					{
						items.Remove(item);
						if (ItemRemoved != null)
						{
							ItemRemoved(this, new ItemEventArgs(item));
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// A person counts as subscribed from their first membership entry to their last.
		/// </summary>
		private void memberChange_Notified(object sender, SubscriptionEventArgs e)
		{
			string personKey = (e.Value != null ? e.Value : e.PreviousValue) as string;
			int memberships = Memberships(personKey).Count;
			PersonEventArgs personEvent = new PersonEventArgs(mainModel.GetPerson(personKey));
			if (e.Reason == SubscriptionNotification.Add && memberships == 1 && PersonSubscribed != null)
			{
				PersonSubscribed(this, personEvent);
			}
			else if (e.Reason == SubscriptionNotification.Remove && memberships == 0 && PersonUnsubscribed != null)
			{
				PersonUnsubscribed(this, personEvent);
			}
		}

		private void memberChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			if (Activated != null)
			{
				Activated(this, new PlaceEventArgs(this));
			}
		}
	}
}
