using System;
using System.Drawing;
using System.Windows.Forms;
using GroupLab.Networking;
using SideItem;

namespace CbModel
{
	/// <summary>
	/// An item posted into a place, stored as a Map {type, owner, place} at its path, and run by the
	/// IItem plug-in its type names.
	/// </summary>
	public class Item
	{
		private SharedDictionary sd;
		private MainModel mainModel;
		private string path;
		private string type;
		private bool master;
		private Person owner;
		private Place place;
		private IItem item;

		/// <summary>
		/// Starts the item's plug-in with the owner as current user; the owner is master of what they
		/// posted.
		/// </summary>
		public Item(SharedDictionary sd, MainModel mainModel, string path) : this(sd, mainModel, path, (Map)sd[path])
		{
		}

		/// <summary>
		/// Starts the item from map, its value as posted: a plug-in of another program may already
		/// have rewritten the owner in the dictionary.
		/// </summary>
		internal Item(SharedDictionary sd, MainModel mainModel, string path, Map map)
		{
			this.sd = sd;
			this.mainModel = mainModel;
			this.path = path;
			type = (string)map["type"];
			master = (string)map["owner"] == mainModel.Owner.Key;
			place = new Place(sd, mainModel, map["place"] as string ?? string.Empty);
			item = mainModel.NewItem(type);
			item.ItemChanged += new ChangeEventHandler(item_ItemChanged);
			item.StartItem(sd, path, master, mainModel.Owner.Key);
			// Read after StartItem, which may rewrite the owner.
			owner = new Person(sd, mainModel, (string)((Map)sd[path])["owner"]);
		}

		#region Properties
		public string Type
		{
			get { return type; }
		}

		public bool Master
		{
			get { return master; }
		}

		public Person Owner
		{
			get { return owner; }
		}

		public Place Place
		{
			get { return place; }
		}

		public bool isLogSD
		{
			get { return mainModel.isLogSD; }
		}

		internal string Path
		{
			get { return path; }
		}
		#endregion

		#region Events
		public event ChangeEventHandler ImportanceChangedUp;
		public event ChangeEventHandler ImportanceChangedDown;
		#endregion

		public Control GetTile(int focus)
		{
			return item.GetTile(focus);
		}

		public Control GetTransientFocus(Size size)
		{
			return item.GetTransientFocus(size);
		}

		public void SeparateItem()
		{
			item.SeparateItem();
		}

		public void StopItem()
		{
			item.StopItem();
		}

		/// <summary>
		/// Removes the item, with its data, from the place.
		/// </summary>
		public void Delete()
		{
			sd.Remove(path);
		}

		#region Logging
		public void logDisplayTooltip()
		{
			mainModel.Log("DisplayTooltip", path, null);
		}

		public void logCloseTooltip()
		{
			mainModel.Log("CloseTooltip", path, null);
		}

		public void logDisplaySeparate()
		{
			mainModel.Log("DisplaySeparate", path, null);
		}

		public void logCloseSeparate()
		{
			mainModel.Log("CloseSeparate", path, null);
		}

		public void logCloseTile(bool master, string owner)
		{
			mainModel.Log("CloseTile", path, (master ? "master " : "other ") + owner);
		}

		public void logFocusChange(int focus)
		{
			mainModel.Log("FocusChange", path, focus);
		}

		public void logLockChange(string locked)
		{
			mainModel.Log("LockChange", path, locked);
		}
		#endregion

		/// <summary>
		/// A positive importance raises the tile by that much, a negative one lowers it by its size.
		/// </summary>
		private void item_ItemChanged(object sender, ChangeEventArgs e)
		{
			if (e.Importance > 0 && ImportanceChangedUp != null)
			{
				ImportanceChangedUp(this, e);
			}
			else if (e.Importance < 0 && ImportanceChangedDown != null)
			{
				ImportanceChangedDown(this, new ChangeEventArgs(-e.Importance));
			}
		}
	}
}
