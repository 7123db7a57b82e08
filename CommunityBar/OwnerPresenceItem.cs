/*
 * Shows the owner's presence from a contact-list group as one bar item. The constructor takes the
 * group's contact list, and both the tile view and the tooltip come from that list's Presence
 * object.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CommunityBar;
using BarInterface;
using SideItem;
using CbModel;

namespace CommunityBar
{
	public class OwnerPresenceItem : BarInterface.Item
	{
		ContactList contactList;
		ItemTooltipView tooltip;

		public OwnerPresenceItem(ContactListGroup g)
		{
			InitializeComponent();
			Group = g;
			contactList = g.ContactList;
			ResetView();

			// The tooltip is built once and reused on every hover.
			tooltip = new ItemTooltipView(this, contactList.Presence);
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
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

		public override TooltipView GetTooltipView()
		{
			// Each request re-renders the shared tooltip at a fixed 150 by 150 before returning
			// it.
			tooltip.RefreshView(new Size(150, 150));
			return tooltip;
		}

		public override Control GetView(int focus)
		{
			// The tile depends on the focus level passed in by the bar, and it is docked to fill
			// the item's area.
			Control c = contactList.Presence.GetTile(focus);
			c.Dock = DockStyle.Fill;
			return c;
		}

		private System.ComponentModel.Container components = null;
	}
}
