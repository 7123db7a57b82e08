/*
 * Shows a person's presence for the Presence item. StartItem takes the person from the item's
 * "owner" field, builds the tile and subscribes to that person's "/online" entry. Each
 * notification redraws every live Label, meaning the tile and any transient views, and disposed
 * views drop out of the list. StartItem must run before GetTile, SetWidth or GetTransientFocus,
 * because it creates the tile and the view list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using GroupLab.Networking;
using SideItem;

namespace CbModel
{
	/// <summary>
	/// The built-in Presence item: its tile and transient views show the person it belongs to (the
	/// item's owner) and whether they are online, following changes.
	/// </summary>
	public class Presence : IItem
	{
		private SharedDictionary sd;
		private string personKey;
		private Label tile;
		private ArrayList views;
		private Subscription onlineChange;

		public event ChangeEventHandler ItemChanged;

		public int MaxHeight()
		{
			return 100;
		}

		public int MinHeight()
		{
			return 16;
		}

		public void StartItem(SharedDictionary sd, string path, bool master, string currentUserKey)
		{
			this.sd = sd;
			personKey = (string)((Map)sd[path])["owner"];
			// The list must exist before NewView, which adds the tile to it.
			views = new ArrayList();
			tile = NewView();
			onlineChange = MainModel.Subscribe(sd, personKey + "/online", new SubscriptionEventHandler(onlineChange_Notified), null);
		}

		public void StopItem()
		{
			onlineChange.Enabled = false;
		}

		public Control GetTile(int focus)
		{
			// The focus value becomes the tile height in pixels as given.
			tile.Height = focus;
			return tile;
		}

		public Control GetTransientFocus(Size size)
		{
			Label view = NewView();
			view.Size = size;
			return view;
		}

		public void SetWidth(int width)
		{
			tile.Width = width;
		}

		/// <summary>
		/// A presence has no window of its own.
		/// </summary>
		public void SeparateItem()
		{
		}

		private Label NewView()
		{
			Label view = new Label();
			view.Font = new Font("Tahoma", 8.25F);
			view.TextAlign = ContentAlignment.MiddleCenter;
			// Once disposed, a view leaves the list, so later notifications stop redrawing it.
			view.Disposed += new EventHandler(view_Disposed);
			views.Add(view);
			Show(view);
			return view;
		}

		private void Show(Label view)
		{
			// A person counts as online while their transient online entry exists.
			bool online = sd.Contains(personKey + "/online");
			view.Text = sd[personKey] + "\n" + (online ? "Online" : "Offline");
			view.BackColor = online ? Color.PaleGreen : Color.LightGray;
		}

		private void view_Disposed(object sender, EventArgs e)
		{
			views.Remove(sender);
		}

		private void onlineChange_Notified(object sender, SubscriptionEventArgs e)
		{
			// Every notification, whatever its reason, redraws all views from the current
			// dictionary state.
			foreach (Label view in views)
			{
				Show(view);
			}
		}
	}
}
