/*
 * Tooltip for a contact list, titled with the list's name. It holds one button that opens a
 * ManageContactsForm for that list and model.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CbModel;
using BarInterface;
namespace CommunityBar
{
	/// <summary>
	/// Summary description for ContactListTooltipView.
	/// </summary>
	public class ContactListTooltipView : BarInterface.TooltipView
	{
		private System.Windows.Forms.Button manageContactsBtn;
		private CbModel.ContactList contactList;
		private CbModel.MainModel mainModel;
		private System.ComponentModel.Container components = null;

		public ContactListTooltipView(MainModel mainModel, ContactList contactList)
		{
			InitializeComponent();
			this.mainModel = mainModel;
			this.contactList = contactList;
			SetTitle(this.contactList.Name);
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

		private void InitializeComponent()
		{
			this.manageContactsBtn = new System.Windows.Forms.Button();
			this.itemPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// itemPanel
			// 
			this.itemPanel.Controls.Add(this.manageContactsBtn);
			this.itemPanel.Name = "itemPanel";
			// 
			// manageContactsBtn
			// 
			this.manageContactsBtn.Location = new System.Drawing.Point(0, 32);
			this.manageContactsBtn.Name = "manageContactsBtn";
			this.manageContactsBtn.Size = new System.Drawing.Size(150, 32);
			this.manageContactsBtn.TabIndex = 0;
			this.manageContactsBtn.Text = "Add/Remove Contacts";
			this.manageContactsBtn.Click += new System.EventHandler(this.manageContactsBtn_Click);
			// 
			// ContactListTooltipView
			// 
			this.Name = "ContactListTooltipView";
			this.itemPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void manageContactsBtn_Click(object sender, System.EventArgs e)
		{
			// Show is modeless, so several forms may be open at once and the click returns at
			// once.
			ManageContactsForm mcForm = new ManageContactsForm(this.mainModel, this.contactList);
			mcForm.Show();
		}
	}
}
