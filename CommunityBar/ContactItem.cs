/*
 * Bar item for one online contact, whose tile and tooltip both come from the presence item the
 * person returns for the owner. When the person's presence changes, the item fetches the new
 * presence, resets its view and rebuilds its tooltip. The presence handler is detached in Dispose.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SideItem;
using CbModel;
using BarInterface;
namespace CommunityBar
{
	/// <summary>
	/// Summary description for ContactItem.
	/// </summary>
	public class ContactItem : BarInterface.Item
	{
        private Person contact;
		private CbModel.Item presence;
		private ItemTooltipView tooltip;
		private System.ComponentModel.Container components = null;

		public ContactItem(ContactListGroup clGroup, Person contact) : base()
		{
			InitializeComponent();
			this.Group = clGroup;
			this.contact = contact;
			this.contact.PresenceChanged += new PersonEventHandler(this.contact_PresenceChanged);
			// Fetched before the tooltip is built, because the tooltip is constructed from it.
			this.presence = this.contact.GetPresenceForOwner();
			ResetView();
			this.tooltip = new ItemTooltipView(this, this.presence);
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
			this.contact.PresenceChanged -= new PersonEventHandler(this.contact_PresenceChanged);
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		#region BarInterface.Item members
				
		public override TooltipView GetTooltipView()
		{	
			// Refreshed at 150 by 150 on each request, so the tooltip shows the current presence
			// content.
			tooltip.RefreshView(new Size(150, 150));
			return this.tooltip;
		}

		public override Control GetView(int focus)
		{
			// The tile is docked to fill whatever container the bar places it in.
			Control tileView = this.presence.GetTile(focus);
			tileView.Dock = System.Windows.Forms.DockStyle.Fill;
			return tileView;
		}
		#endregion

		/// <summary>
		/// The presence item is fetched again, the view reset so GetView builds its tile from the
		/// new one, and the tooltip built anew for it.
		/// </summary>
		private void contact_PresenceChanged(object sender, PersonEventArgs e)
		{
			this.presence = this.contact.GetPresenceForOwner();
			this.ResetView();
			this.tooltip = new ItemTooltipView(this, this.presence);
		}
	}
}
