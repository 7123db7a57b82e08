/*
 * Bar item wrapping one model item in a place group. Its tile and tooltip come from the model
 * item, and its close button deletes the item, asking for confirmation when the user is not its
 * master. UserFocus scales with changes in the place's focus, rises with importance-up events up
 * to 100 and falls with importance-down events no lower than the place's focus. The log overrides
 * pass through to the model item only when isLogSD is set. Handlers on the model item and the
 * place are detached in Dispose.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SideItem;
using CbModel;
using BarInterface;
namespace CommunityBar
{
	/// <summary>
	/// Summary description for ItemItem.
	/// </summary>
	public class ItemItem : BarInterface.Item
	{
		private CbModel.Item modelItem;
		private PlaceGroup placeGroup;
		private ItemTooltipView tooltip;
		/// <summary>
		/// Place focus seen at the last FocusChanged. It starts at 100, so the first call scales
		/// UserFocus by the place focus taken as a percentage.
		/// </summary>
		private int oldPlaceFocus;
		/// <summary>
		/// Fractional focus change not yet applied to the integer UserFocus.
		/// </summary>
		private float pendingPlaceFocusChange;
		private System.ComponentModel.Container components = null;

		public ItemItem(PlaceGroup placeGroup, CbModel.Item modelItem) : base()
		{
			InitializeComponent();
			this.modelItem = modelItem;
			this.Group = placeGroup;
            this.placeGroup = placeGroup;
            if(this.modelItem.Type == "DataLog") 
                this.hideCloseButton();
		    this.pendingPlaceFocusChange = 0.0F;
		    this.oldPlaceFocus = 100;
		    // Called once before the handlers are attached, so UserFocus starts scaled to the
		    // current place focus. For example, a place focus of 50 takes a UserFocus of 80 to 40:
		    // ratio 0.5, delta -40, applied in full.
		    Place_FocusChanged(this.placeGroup.Place, new EventArgs());
			this.modelItem.ImportanceChangedUp += new SideItem.ChangeEventHandler(modelItem_ImportanceChangedUp);
			this.modelItem.ImportanceChangedDown += new SideItem.ChangeEventHandler(modelItem_ImportanceChangedDown);
			this.placeGroup.Place.FocusChanged += new EventHandler(Place_FocusChanged);
			this.ResetView();
			this.tooltip = new ItemTooltipView(this, this.modelItem);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			this.modelItem.ImportanceChangedUp -= new SideItem.ChangeEventHandler(modelItem_ImportanceChangedUp);
			this.modelItem.ImportanceChangedDown -= new SideItem.ChangeEventHandler(modelItem_ImportanceChangedDown);
			this.placeGroup.Place.FocusChanged -= new EventHandler(Place_FocusChanged);
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		protected override void closeButton_Click(object sender, System.EventArgs e)
		{
            // The close is logged first, with the master flag and the owner's key, before any
            // deletion.
            if(modelItem.isLogSD) logCloseTile(modelItem.Master, modelItem.Owner.Key);
			if(modelItem.Master)
			{
				modelItem.Delete();
				
			}
			else if (MessageBox.Show("You are about to delete an item that someone else has posted.  Are you sure you want to do this?", "Delete Item Check", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				modelItem.Delete();
			}
		}

		#region BarInterface.Item members
		
		public override TooltipView GetTooltipView()
		{	
			tooltip.RefreshView(new Size(150, 150));
			return this.tooltip;
		}

        public override void logCloseTooltip()
        {
            if(modelItem.isLogSD)
                modelItem.logCloseTooltip();
        }

        public override void logDisplayTooltip()
        {
            if(modelItem.isLogSD)
                modelItem.logDisplayTooltip();
        }

        public override void logCloseSeparate()
        {
            if(modelItem.isLogSD)
                modelItem.logCloseSeparate();
        }

        public override void logDisplaySeparate()
        {
            if(modelItem.isLogSD)
                modelItem.logDisplaySeparate();
        }

        public override void logCloseTile(bool master, string owner)
        {
            if(modelItem.isLogSD)
                modelItem.logCloseTile(master, owner);
        }

        public override void logFocusChange(int focus)
        {
            if(modelItem.isLogSD)
                modelItem.logFocusChange(focus);
        }

        public override void logLockChange(string locked)
        {
            if(modelItem.isLogSD)
                modelItem.logLockChange(locked);
        }

		public override Control GetView(int focus)
		{
			// The tile is returned as the model builds it, without setting Dock.
			return this.modelItem.GetTile(focus);
		}
		#endregion

		#region CbModel.Item members
		private void modelItem_ImportanceChanged(object sender, ChangeEventArgs e)
		{
		}
		#endregion

		/// <summary>
		/// UserFocus scales by new/old place focus. Deltas add up in pendingPlaceFocusChange; once
		/// its size passes 1, UserFocus moves by the whole part of pending, which then leaves it.
		/// E.g. 50 with focus 100 to 103: delta 1.5, UserFocus 51, pending 0.5.
		/// </summary>
		private void Place_FocusChanged(object sender, EventArgs e)
		{
			float focusRatio = ((float)this.placeGroup.Place.Focus/this.oldPlaceFocus);
			float newGroupFocus = focusRatio*this.UserFocus;
			float delta = newGroupFocus - this.UserFocus;
			this.pendingPlaceFocusChange += delta;
			// The test is strictly greater than 1, so a pending change of exactly 1 waits for a
			// later call. The int cast truncates toward zero and keeps the sign: -2.7 moves
			// UserFocus by -2 and leaves -0.7.
			if(Math.Abs(this.pendingPlaceFocusChange) > 1)
			{
				this.UserFocus += (int)this.pendingPlaceFocusChange;
				this.pendingPlaceFocusChange -= (int)this.pendingPlaceFocusChange;
			}
			this.oldPlaceFocus = this.placeGroup.Place.Focus;
		}

		private void modelItem_ImportanceChangedUp(object sender, ChangeEventArgs e)
		{
			// Raised only while below 100 and clamped at 100. With UserFocus 95 and importance 10,
			// it becomes 100.
			if(this.UserFocus < 100)
			{
				if(this.UserFocus+e.Importance > 100)
				{
					this.UserFocus = 100;
				}
				else
				{
					this.UserFocus += e.Importance;
				}
			}
		}

		private void modelItem_ImportanceChangedDown(object sender, ChangeEventArgs e)
		{
			
			// The place focus is the floor. With UserFocus 60, place focus 50 and importance 15,
			// UserFocus becomes 50; at or below the floor nothing changes.
			int placeFocus = this.placeGroup.Place.Focus;
			if(this.UserFocus > placeFocus)
			{
				if(this.UserFocus-e.Importance < placeFocus)
				{
					this.UserFocus = placeFocus;
				}
				else
				{
					this.UserFocus -= e.Importance;
				}
			}
		}
	}
}
