/*
 * Fixed-height bar item for a contact list, showing a label with the number of its contacts whose
 * Status is Offline. The count is built in the constructor and rebuilt from scratch whenever a
 * contact is added, removed, logs in or logs out. Its tooltip is an OfflineContactsTooltipView
 * over the same list.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CbModel;
using BarInterface;
namespace CommunityBar
{
	public class OfflineContactsItem : BarInterface.Item
	{
		private ContactList contactList;
		private Label display;
		private OfflineContactsTooltipView tooltip;
		private int contactCount;
        private System.ComponentModel.Container components = null;

		public OfflineContactsItem(ContactListGroup clGroup) : base()
		{
			InitializeComponent();
			this.Group = clGroup;
			// Zeroed before the first count because InitOfflineContactCount only adds to it.
			this.contactCount = 0;
			this.contactList = clGroup.ContactList;
			this.display = new Label();
			this.display.Text = contactCount+" Offline";
			this.display.BackColor = Color.Blue;
			this.display.ForeColor = Color.Yellow;
			this.display.Dock = DockStyle.Fill;
			this.InitOfflineContactCount();
			this.ResetView();
			this.tooltip = new OfflineContactsTooltipView(this.contactList);
			this.contactList.ContactAdded += new PersonEventHandler(this.contacts_Changed);
			this.contactList.ContactRemoved += new PersonEventHandler(this.contacts_Changed);
			this.contactList.ContactLoggedIn += new PersonEventHandler(this.contacts_Changed);
			this.contactList.ContactLoggedOut += new PersonEventHandler(this.contacts_Changed);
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
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

        #region Properties

        public override int MaxHeight { get { return 15;} }
        /// <summary>
        /// Derived from MaxHeight, so the height range is 10 to 15.
        /// </summary>
        public override int MinHeight { get { return MaxHeight-5;} }
        #endregion

		private void InitOfflineContactCount()
		{
			foreach(Person p in this.contactList.Contacts)
			{
				// Only the exact string Offline counts; any other status counts as online.
				if(p.Status == "Offline") this.contactCount++;
			}
			this.UpdateLabel();
		}

		/// <summary>
		/// Neither public counter rewrites the label; only UpdateLabel does, after a recount.
		/// </summary>
		public void AddOfflineContact()
		{
			this.contactCount++;
		}

		public void RemoveOfflineContact()
		{
			this.contactCount--;
		}

        private void UpdateLabel()
        {
            this.display.Text = contactCount+" Offline";
        }

		#region BarInterface.Item members
		
		public override TooltipView GetTooltipView()
		{
			return tooltip;
		}

		public override Control GetView(int focus)
		{
			return display;
		}
		#endregion

		#region CbModel.ContactList members
		/// <summary>
		/// Recounts the offline contacts, then rewrites the label.
		/// </summary>
		private void contacts_Changed(object sender, PersonEventArgs e)
		{
			// Reset to zero first; otherwise the recount would add to the old total.
			this.contactCount = 0;
			this.InitOfflineContactCount();
		}
		#endregion
	}
}
