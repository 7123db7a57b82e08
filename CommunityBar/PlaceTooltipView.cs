/*
 * Shows a place as a tooltip-style panel with four parts: a member tree split into Online and
 * Offline, a column of buttons for creating items and leaving the place, a grid of fixed-size item
 * previews, and a slider bound to the place's focus value. The constructor builds the menu, the
 * member tree and the item grid from the place's current state. It then subscribes to the place's
 * item and membership events so the view follows later changes, and Dispose removes those
 * subscriptions along with each per-person status subscription. Each item occupies a numbered slot
 * in a list that is kept in step with an item-to-slot table, and freed slots hold null until they
 * are reused.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using BarInterface;
using CbModel;
using Item = CbModel.Item;

namespace CommunityBar
{
	/// <summary>
	/// Summary description for PlaceTooltipView.
	/// </summary>
	public class PlaceTooltipView : TooltipView
	{
		/// <summary>
		/// Number of columns once the view holds more than one item; every row below the first
		/// holds up to this many items.
		/// </summary>
		const int GRID_WIDTH = 4;
		/// <summary>
		/// Side in pixels of each grid cell; item panels, the menu panel and the member tree are
		/// all this size, and layout sizes and positions are multiples of it.
		/// </summary>
		const int ITEM_SIDE = 150;

		Place place;
		MainModel mainModel;
		System.Windows.Forms.Panel viewPanel;
		System.Windows.Forms.Panel menuPanel;
		PlaceGroup placeGroup;
        /// <summary>
        /// Slot index to item panel; a removed item leaves a null entry so the other items keep
        /// their slot numbers and therefore their positions.
        /// </summary>
        ArrayList itemViews;
        /// <summary>
        /// Maps each Item to its slot in itemViews so the panel can be found when the place reports
        /// the item removed.
        /// </summary>
        Hashtable itemsToViewIndex;
		TreeView memberTreeView;
		TreeNode onlineNode, offlineNode;
		/// <summary>
		/// Maps each Person to their node in the member tree; its keys are also the people whose
		/// StatusChanged handler Dispose detaches.
		/// </summary>
		Hashtable treeNodes;
        private System.Windows.Forms.TrackBar placeFocusTrackBar;
		/// <summary>
		/// Count of non-null entries in itemViews; the layout size and the first two slot positions
		/// depend on it.
		/// </summary>
		int viewCount;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PlaceTooltipView(MainModel mainModel, Place place, PlaceGroup placeGroup)
		{
			this.place = place;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // The slider's range is 5 to 100, so place.Focus must fall within it or TrackBar.Value
            // throws ArgumentOutOfRangeException.
            placeFocusTrackBar.Value = this.place.Focus;
			this.placeGroup = placeGroup;
			this.SetMainColour(this.place.Colour.BaseColour);
			memberTreeView.BackColor = this.place.Colour.BaseColour;
			// Starting size with no items: member tree beside menu (150 + 150 = 300 wide), one
			// cell plus the title bar high; AddItem recomputes this once items exist.
			this.Size = new System.Drawing.Size(menuPanel.Width + memberTreeView.Width, menuPanel.Height + titlePanel.Height);
            this.Height += placeFocusTrackBar.Height;
            // mainModel must be assigned before CreateMenu runs, because CreateMenu reads its
            // ItemTypes.
            this.mainModel = mainModel;

			CreateMenu();
			ListMembers();
			InitialiseItems();

			this.SetTitle(this.place.Name);
			
			// Hook up events
            this.place.ItemAdded += new ItemEventHandler(place_ItemAdded);
            this.place.ItemRemoved += new ItemEventHandler(place_ItemRemoved);
			this.place.PersonSubscribed += new PersonEventHandler(place_PersonSubscribed);
			this.place.PersonUnsubscribed += new PersonEventHandler(place_PersonUnsubscribed);

            // The inherited slider is hidden; placeFocusTrackBar drives place.Focus instead.
            focusTrackBar.Visible = false;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			// Uphook events
            place.ItemAdded -= new ItemEventHandler(place_ItemAdded);
            place.ItemRemoved -= new ItemEventHandler(place_ItemRemoved);
			place.PersonSubscribed -= new PersonEventHandler(place_PersonSubscribed);
			place.PersonUnsubscribed -= new PersonEventHandler(place_PersonUnsubscribed);

			// Every person added through AddPerson is a key here, so this removes each status
			// subscription AddPerson made.
			foreach(Person p in treeNodes.Keys)
			{
				p.StatusChanged -= new PersonEventHandler(p_StatusChanged);
			}

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.viewPanel = new System.Windows.Forms.Panel();
            this.menuPanel = new System.Windows.Forms.Panel();
            this.memberTreeView = new System.Windows.Forms.TreeView();
            this.placeFocusTrackBar = new System.Windows.Forms.TrackBar();
            this.itemPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.focusTrackBar)).BeginInit();
            this.viewPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.placeFocusTrackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // itemPanel
            // 
            this.itemPanel.Controls.Add(this.viewPanel);
            this.itemPanel.Name = "itemPanel";
            this.itemPanel.Size = new System.Drawing.Size(300, PlaceTooltipView.ITEM_SIDE);
            // 
            // titlePanel
            // 
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new System.Drawing.Size(300, 24);
            // 
            // focusTrackBar
            // 
            this.focusTrackBar.Location = new System.Drawing.Point(0, 0);
            this.focusTrackBar.Name = "focusTrackBar";
            this.focusTrackBar.Size = new System.Drawing.Size(300, 42);
            // 
            // viewPanel
            // 
            this.viewPanel.Controls.Add(this.menuPanel);
            this.viewPanel.Controls.Add(this.memberTreeView);
            this.viewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.viewPanel.Location = new System.Drawing.Point(0, 0);
            this.viewPanel.Name = "viewPanel";
            this.viewPanel.Size = new System.Drawing.Size(298, 148);
            this.viewPanel.TabIndex = 0;
            // 
            // menuPanel
            // 
            this.menuPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.menuPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.menuPanel.Location = new System.Drawing.Point(148, 0);
            this.menuPanel.Name = "menuPanel";
            this.menuPanel.Size = new System.Drawing.Size(PlaceTooltipView.ITEM_SIDE, PlaceTooltipView.ITEM_SIDE);
            this.menuPanel.TabIndex = 0;
            // 
            // memberTreeView
            // 
            this.memberTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.memberTreeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.memberTreeView.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.memberTreeView.ImageIndex = -1;
            this.memberTreeView.Indent = 15;
            this.memberTreeView.ItemHeight = 12;
            this.memberTreeView.Location = new System.Drawing.Point(-2, 0);
            this.memberTreeView.Name = "memberTreeView";
            this.memberTreeView.SelectedImageIndex = -1;
            this.memberTreeView.ShowRootLines = false;
            this.memberTreeView.Size = new System.Drawing.Size(PlaceTooltipView.ITEM_SIDE, PlaceTooltipView.ITEM_SIDE);
            this.memberTreeView.TabIndex = 1;
            // 
            // placeFocusTrackBar
            // 
            this.placeFocusTrackBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.placeFocusTrackBar.Location = new System.Drawing.Point(0, 214);
            this.placeFocusTrackBar.Maximum = 100;
            this.placeFocusTrackBar.Minimum = 5;
            this.placeFocusTrackBar.Name = "placeFocusTrackBar";
            this.placeFocusTrackBar.Size = new System.Drawing.Size(300, 42);
            this.placeFocusTrackBar.TabIndex = 4;
            this.placeFocusTrackBar.TickFrequency = 5;
            this.placeFocusTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.placeFocusTrackBar.Value = 5;
            this.placeFocusTrackBar.Scroll += new System.EventHandler(this.placeFocusTrackBar_Scroll);
            // 
            // PlaceTooltipView
            // 
            this.Controls.Add(this.placeFocusTrackBar);
            this.Name = "PlaceTooltipView";
            this.Size = new System.Drawing.Size(300, 256);
            this.Controls.SetChildIndex(this.placeFocusTrackBar, 0);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.Controls.SetChildIndex(this.itemPanel, 0);
            this.itemPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.focusTrackBar)).EndInit();
            this.viewPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.placeFocusTrackBar)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
 
		/// <summary>
		/// Each item button's Text is the type string that itemBtn_Click passes to CreateItem, so
		/// labels must be exact type names. Chat and DataLog are skipped in the loop, and Chat gets
		/// its own button added after the others.
		/// </summary>
		private void CreateMenu()
		{
			// Leave group button
			Button leaveGroupBtn = new Button();
			leaveGroupBtn.Height = 18;
			leaveGroupBtn.Font = new Font("Tahoma", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			leaveGroupBtn.FlatStyle = FlatStyle.Flat;
			leaveGroupBtn.BackColor = place.Colour.DarkColour;
			leaveGroupBtn.ForeColor = place.Colour.BaseColour;
			leaveGroupBtn.Text = "Leave this Place";
			leaveGroupBtn.Click += new EventHandler(leaveGroupBtn_Click);
			leaveGroupBtn.Dock = DockStyle.Bottom;
			menuPanel.Controls.Add(leaveGroupBtn);

			// Subscribe / Presence
			Button b = new Button();
			b.Height = 18;
			b.Font = new Font("Tahoma", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			b.FlatStyle = FlatStyle.Flat;
			b.BackColor = place.Colour.DarkColour;
			b.ForeColor = place.Colour.BaseColour;
			b.Text = "Presence";
			b.Dock = DockStyle.Top;
			b.Click += new EventHandler(itemBtn_Click);
			menuPanel.Controls.Add(b);

			foreach(string itemType in this.mainModel.ItemTypes)
			{
                if (itemType != "Chat" && itemType != "DataLog")
				{
					b = new Button();
					b.Height = 18;
					b.Font = new Font("Tahoma", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
					b.FlatStyle = FlatStyle.Flat;
					b.BackColor = place.Colour.DarkColour;
					b.ForeColor = place.Colour.BaseColour;
					b.Text = itemType;
					b.Dock = DockStyle.Top;
					b.Click += new EventHandler(itemBtn_Click);
					menuPanel.Controls.Add(b);
				}
			}

            // Chat
            b = new Button();
            b.Height = 18;
            b.Font = new Font("Tahoma", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            b.FlatStyle = FlatStyle.Flat;
            b.BackColor = place.Colour.DarkColour;
            b.ForeColor = place.Colour.BaseColour;
            b.Text = "Chat";
            b.Dock = DockStyle.Top;
            b.Click += new EventHandler(itemBtn_Click);
            menuPanel.Controls.Add(b);
        }

		/// <summary>
		/// The Online and Offline group nodes must exist before any person is added, since
		/// AddPerson files each node under one of them.
		/// </summary>
		private void ListMembers()
		{
			onlineNode = new TreeNode("Online");
			memberTreeView.Nodes.Add(onlineNode);
			offlineNode = new TreeNode("Offline");
			memberTreeView.Nodes.Add(offlineNode);

			treeNodes = new Hashtable();

			onlineNode.Expand();
			offlineNode.Expand();

			foreach(Person p in place.People)
			{
				AddPerson(p);
			}
		}

		private void AddPerson(Person p)
		{
			TreeNode n = new TreeNode(p.ToString());
			// Hashtable.Add throws ArgumentException if the person is already a key, so each
			// person can be added only once.
			treeNodes.Add(p, n);

			// Only the exact status string Online counts as online; any other value files the
			// person as offline.
			if(p.Status == "Online")
			{
				onlineNode.Nodes.Add(n);
			}
			else
			{
				offlineNode.Nodes.Add(n);
			}

			p.StatusChanged += new PersonEventHandler(p_StatusChanged);
		}

		private void InitialiseItems()
		{
			this.itemViews = new ArrayList();
            this.itemsToViewIndex = new Hashtable();

			viewCount = 0;
			foreach(Item i in place.Items)
			{
				AddItem(i);
			}
		}

        private void place_ItemAdded(object sender, ItemEventArgs e)
		{
            this.AddItem(e.Item);
        }

        private void place_ItemRemoved(object sender, ItemEventArgs e)
		{
            // The cast unboxes the stored slot number, so the item must have been added through
            // AddItem; a missing key yields null and the cast throws.
            int viewIndex = (int)itemsToViewIndex[e.Item];
			Control c = itemViews[viewIndex] as Control;
			viewPanel.Controls.Remove(c);
			c.Dispose();

			// The slot is nulled rather than removed so that later slots keep their indexes;
			// FindViewSlot gives this slot to the next item.
			itemViews[viewIndex] = null;
            this.itemsToViewIndex.Remove(e.Item);
			viewCount--;
        }

        /// <summary>
        /// The size is computed from viewCount before the increment, so it already allows for the
        /// new item. A new viewPanel replaces the field, and adding the tree, menu and existing
        /// panels to it moves them out of the old one. For example, the first item (viewCount 0)
        /// gives a 450-pixel-wide view with the item at x 0, the tree at 150 and the menu at 300.
        /// The second item widens the view to 600, moves the tree to 300, the menu to 450 and the
        /// first item to 150, and places the new item at 0.
        /// </summary>
        private void AddItem(Item item)
		{
			Control innerView = item.GetTransientFocus(new Size(ITEM_SIDE, ITEM_SIDE));
			Panel itemPanel = new Panel();
			itemPanel.Size = new Size(ITEM_SIDE, ITEM_SIDE);
			itemPanel.Dock = DockStyle.None;
			innerView.Dock = DockStyle.Fill;
			itemPanel.Controls.Add(innerView);

			itemPanel.BorderStyle = BorderStyle.FixedSingle;

			viewPanel = new Panel();
			int viewIndex = FindViewSlot();
			Size newSize = CalculateSize();
			viewPanel.Size = newSize;
			this.Size = new System.Drawing.Size(newSize.Width, newSize.Height + titlePanel.Height);
            this.Height += placeFocusTrackBar.Height;
            // If we are adding an item above the membership and menu,
			// then move those controls to the right hand side to
			// make sure they stay in the top right corner
			if(viewCount == 0 || viewCount == 1)
			{
				memberTreeView.Location = new Point(viewPanel.Width - ITEM_SIDE * 2, 0);
				// Menu is same size as a grid square so put in far corner easy...
				menuPanel.Location = new Point(viewPanel.Width - ITEM_SIDE, 0);

				// If there is already an item in slot 0 of the view
				// panel then move that
				if(viewCount == 1 && itemViews[0] != null)
				{
					(itemViews[0] as Control).Location = new Point(viewPanel.Width - ITEM_SIDE * 3, 0);
				}
			}

			// Add membership & menu as we have moved them by changing
			// the view size
			viewPanel.Controls.Add(this.memberTreeView);
			viewPanel.Controls.Add(this.menuPanel);

			// Add back in all the non-null items
			for(int i = 0; i < itemViews.Count; ++i)
			{
				Control c = itemViews[i] as Control;
				if(c != null)
				{
					viewPanel.Controls.Add(c);
				}
			}

			// And add the new item
			itemPanel.Location = this.CalculateViewPosition(viewIndex);
			itemPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;

			viewPanel.Controls.Add(itemPanel);
			this.SetView(viewPanel);

			// Nulls are appended so that an index just past the end exists before assignment; a
			// reused slot needs no padding.
			while(viewIndex >= itemViews.Count)
			{
				itemViews.Add(null);
			}

			itemViews[viewIndex] = itemPanel;
            this.itemsToViewIndex.Add(item, viewIndex);
			viewCount++;
		}

		/// <summary>
		/// Cells are counted from viewCount before the new item is added. For example, viewCount 2
		/// gives 4 x ((2 - 2) / 4 + 2) = 4 x 2 cells, or 600 x 300 pixels, and viewCount 6 gives 4
		/// / 4 + 2 = 3 rows.
		/// </summary>
		private Size CalculateSize()
		{
			int xSize, ySize;
			if(viewCount == 0)
			{
				// The menu, member list and something
				xSize = 3;
				ySize = 1;
			}
			else
			{
				xSize = GRID_WIDTH;

				if(viewCount == 1)
				{
					// The menu and member list
					ySize = 1;
				}
				else
				{
					ySize = (viewCount - 2) / GRID_WIDTH + 2;
				}
			}

			return new Size(xSize * ITEM_SIDE, ySize * ITEM_SIDE);
		}

		/// <summary>
		/// Slots 0 and 1 share the first row with the tree and menu, and from slot 2 onward items
		/// fill rows of GRID_WIDTH. For example, slot 5 gives x = 3 / 4 remainder 3 and y = 3 / 4 +
		/// 1 = 1, so (450, 150). Slot 0 sits in column 0 only when it is the sole item.
		/// </summary>
		private Point CalculateViewPosition(int n)
		{
			int x, y;
			if(n == 0)
			{
				if(viewCount == 0)
				{
					x = 0;
				}
				else
				{
					x = 1;
				}

				y = 0;
			}
			else if (n == 1)
			{
				x = 0;
				y = 0;
			}
			else
			{
				// Remainder are a grid in a 4-1 layout
				x = (n - 2) % GRID_WIDTH;
				y = (n - 2) / GRID_WIDTH + 1;
			}

			return new Point(x * ITEM_SIDE, y * ITEM_SIDE);
		}

        /// <summary>
        /// Returns the first null slot, or Count to append. For example, [panel, null, panel] gives
        /// 1 and [panel, panel] gives 2.
        /// </summary>
        private int FindViewSlot()
		{
			int viewSlot = itemViews.Count;

			for(int i = 0; i < itemViews.Count; ++i)
			{
				if(itemViews[i] == null)
				{
					viewSlot = i;
					break;
				}
			}
			return viewSlot;
		}

		private void leaveGroupBtn_Click(object sender, System.EventArgs e)
		{
			if(MessageBox.Show("Really leave the Place called \"" + place.Name + "\"", 
							   "Leave Place", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// When one person remains, the user is offered deletion instead; declining
				// unsubscribes exactly as in the other branch.
				if(place.NumPeople == 1)
				{
                    if (MessageBox.Show("You are the last person subscribed to the Place called \"" + place.Name +
                        "\".\n\nDo you want to delete this place?", "Delete " + place.Name + " confirmation", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        place.Delete();
                    }
                    else
                    {
                        this.mainModel.Owner.UnsubscribePlace(this.place);
                    }
				}
				else
				{
					this.mainModel.Owner.UnsubscribePlace(this.place);
				}
			}
		}

		private void itemBtn_Click(object sender, System.EventArgs e)
		{
            string type = ((Button)sender).Text;
			place.CreateItem(type);
            string userKey = this.mainModel.Owner.Key;
            string userName = this.mainModel.Owner.DisplayName;
            // The item is created either way; the extra call with the owner's key and display name
            // happens only when isEventQuestions is set.
            if (mainModel.isEventQuestions)
            {
                place.createItem_btnClick(type, userKey, userName);
            }
		}

		private void place_PersonSubscribed(object sender, CbModel.PersonEventArgs e)
		{
			AddPerson(e.Person);
		}

		private void place_PersonUnsubscribed(object sender, CbModel.PersonEventArgs e)
		{
			// The node is removed from whichever group holds it and the mapping is dropped, so the
			// tree and treeNodes stay in step.
			TreeNode n = treeNodes[e.Person] as TreeNode;
			e.Person.StatusChanged -= new PersonEventHandler(p_StatusChanged);

			if(onlineNode.Nodes.Contains(n))
			{
				onlineNode.Nodes.Remove(n);
			}

			if(offlineNode.Nodes.Contains(n))
			{
				offlineNode.Nodes.Remove(n);
			}

			treeNodes.Remove(e.Person);
		}

        public override void Maximise()
        {
            this.placeGroup.ShowSeparate();
        }

		/// <summary>
		/// Removing the node from both groups before re-adding it keeps it in exactly one group,
		/// and it ends up last in that group.
		/// </summary>
		private void p_StatusChanged(object sender, CbModel.PersonEventArgs e)
		{
			TreeNode n = treeNodes[e.Person] as TreeNode;

			if(onlineNode.Nodes.Contains(n))
			{
				onlineNode.Nodes.Remove(n);
			}

			if(offlineNode.Nodes.Contains(n))
			{
				offlineNode.Nodes.Remove(n);
			}

			if(e.Person.Status == "Online")
			{
				onlineNode.Nodes.Add(n);
			}
			else
			{
				offlineNode.Nodes.Add(n);
			}
		}

        private void placeFocusTrackBar_Scroll(object sender, System.EventArgs e)
        {
            // The slider value (5 to 100) becomes place.Focus at once, and it is also logged when
            // isLogSD or isEventQuestions is set.
            this.place.Focus = placeFocusTrackBar.Value;
            if (mainModel.isLogSD || mainModel.isEventQuestions)
            {
                this.place.logPlaceFocus(this.place.Focus);
            }
        }
	}
}
