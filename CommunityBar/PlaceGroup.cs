/*
 * Shows one place as a group of item views in a bar section. It keeps one view per model item and
 * follows the place's ItemAdded and ItemRemoved events to add or drop views. It can also show a
 * pending invitation as an extra item that is kept outside the item map. A details view of the
 * place can appear as a hover tooltip or in its own window, and opening and closing either is
 * logged when the model's logging flags are on.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CommunityBar;
using BarInterface;
using SideItem;
using CbModel;

namespace CommunityBar
{
	/// <summary>
	/// Models a group of items (e.g. instant messaging, mail, dictionary...) belonging to a place.
	/// </summary>
	public class PlaceGroup : Group
	{
		Place place;
		MainModel mainModel;
		PlaceTooltipView toolView;

		Form separate;
		
		/// <summary>
		/// Maps each CbModel.Item to its ItemItem view, so an item is never shown twice and its
		/// view can be found again on removal.
		/// </summary>
		Hashtable itemModelToView;

		private System.ComponentModel.Container components = null;

		public PlaceGroup(MainModel mainModel, Section section, Place place)
		{
			InitializeComponent();

			Section = section;

			itemModelToView = new Hashtable();

			this.mainModel = mainModel;
			this.place = place;

			Title = place.Name;

			separate = null;

			// The handlers are attached before the Presence item is created, so an ItemAdded
			// raised during creation already reaches AddItemView.
			place.ItemAdded += new ItemEventHandler(place_ItemAdded);
			place.ItemRemoved += new ItemEventHandler(place_ItemRemoved);

			// A Presence item is created only outside contacts mode and only for places the owner
			// belongs to, not places they are merely invited to.
			if (!mainModel.ContactsMode)
			{
				if (!mainModel.Owner.IsInvited(place))
				{
					place.CreateItem("Presence");
				}
			}

			SetMainColour(place.Colour.BaseColour);
		}

		

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			// Unhooks from the place, which can outlive this view.
			place.ItemAdded -= new ItemEventHandler(place_ItemAdded);
			place.ItemRemoved -= new ItemEventHandler(place_ItemRemoved);

			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "PlaceGroup";
		}
		#endregion

		/// <summary>
		/// Can be called more than once, for example on every subscribe event. AddItemView skips
		/// items already in the map, so repeat calls only add views for new items. Layout is
		/// suspended so that all the views are placed in one pass.
		/// </summary>
		public void InitialiseItems()
		{
			SuspendLayout();
			foreach (CbModel.Item item in place.Items)
			{
				AddItemView(item);
			}
			ResumeLayout(true);
		}

		private void place_ItemAdded(object sender, ItemEventArgs e)
		{
			AddItemView(e.Item);
		}

		public Place Place
		{
			get
			{
				return place;
			}
		}

		/// <summary>
		/// The invitation view is not stored in itemModelToView, so RemoveInvitation is the only
		/// path that removes it.
		/// </summary>
		ItemItem invitation;

		public void ShowInvitation()
		{
			invitation = new ItemItem(this, mainModel.Owner.Invitation(place));
			AddItem(invitation);
		}

		public void RemoveInvitation()
		{
			RemoveItem(invitation);
			invitation = null;
		}

		private void AddItemView(CbModel.Item item)
		{
			if (!itemModelToView.Contains(item))
			{
				ItemItem iView = new ItemItem(this, item);
				itemModelToView.Add(item, iView);
				AddItem(iView);
			}
		}

		private void place_ItemRemoved(object sender, ItemEventArgs e)
		{
			// Removal events for items that never got a view are ignored. Otherwise the item is
			// stopped, and its map entry and view are removed.
			if ((e.Item != null) && (itemModelToView.Contains(e.Item)))
			{
				e.Item.StopItem();
				ItemItem iView = (ItemItem)itemModelToView[e.Item];
				itemModelToView.Remove(e.Item);
				RemoveItem(iView);
			}
		}

		#region SetToolTipView
		public override TooltipView GetTooltipView()
		{
			// A new tooltip view is made on each request. The field holds the latest one until its
			// Disposed handler clears it.
			toolView = new PlaceTooltipView(mainModel, place, this);
			toolView.Disposed += new EventHandler(toolView_Disposed);
			if(mainModel.isEventQuestions || mainModel.isLogSD)
				place.logPlaceToolTipDisplay();
			return toolView;
		}

		public void ShowSeparate()
		{
			// The window is reused while it is still open. Closed and Disposed both clear the
			// field, so the next call builds a new one.
			if (separate == null)
			{
				separate = new Form();
				separate.Closed += new EventHandler(separate_Closed);
			}
			PlaceTooltipView tt = new PlaceTooltipView(mainModel, place, this);
			tt.Resize += new EventHandler(tt_Resize);
			separate.Controls.Add(tt);
			// The window starts at the view's size, and tt_Resize keeps it matching when the view
			// changes size.
			separate.ClientSize = tt.Size;
			separate.Disposed += new EventHandler(separate_Disposed);
			separate.Show();

			if(mainModel.isEventQuestions || mainModel.isLogSD)
				place.logPlaceSeparateDisplay();
		}

		private void separate_Closed(object sender, EventArgs e)
		{
			if(mainModel.isEventQuestions || mainModel.isLogSD)
				place.logPlaceSeparateClose();
			separate = null;
		}

		private void tt_Resize(object sender, EventArgs e)
		{
			if (separate != null)
			{
				separate.ClientSize = ((PlaceTooltipView)sender).Size;
			}
		}

		private void toolView_Disposed(object sender, EventArgs e)
		{
			if(mainModel.isEventQuestions || mainModel.isLogSD)
				Place.logPlaceToolTipDispose();
			toolView = null;
		}

		private void separate_Disposed(object sender, EventArgs e)
		{
			separate = null;
		}
		#endregion
	}
}
