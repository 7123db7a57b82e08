/*
 * Tooltip listing a contact list's offline contacts. The list box is first filled with contacts
 * whose Status is Offline, then kept current from the list's events. Logging in or being removed
 * takes a person out, logging out puts one in, and a newly added contact goes in only if offline.
 * Log-in, log-out and removal check Contains before changing the box, and OfflineCount reads the
 * box's item count.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CbModel;
using BarInterface;
namespace CommunityBar
{
	/// <summary>
	/// Summary description for OfflineContactsTooltipView.
	/// </summary>
	public class OfflineContactsTooltipView : TooltipView
	{
		private System.Windows.Forms.ListBox contactsListBox;
		private System.Windows.Forms.Label titleLbl;
		private CbModel.ContactList contactList;
		private System.ComponentModel.Container components = null;

		public OfflineContactsTooltipView(ContactList contactList)
		{
			InitializeComponent();
			this.contactList = contactList;
			// Filled once here; after this only the event handlers change the box.
			this.InitialiseItems();
			this.contactList.ContactLoggedIn += new PersonEventHandler(this.contactList_ContactLoggedIn);
			this.contactList.ContactLoggedOut += new PersonEventHandler(this.contactList_ContactLoggedOut);
			this.contactList.ContactAdded += new PersonEventHandler(contactList_ContactAdded);
			this.contactList.ContactRemoved += new PersonEventHandler(contactList_ContactRemoved);
			SetTitle("Offline Contacts");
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
			// The list outlives this view, so its handlers are detached here.
			this.contactList.ContactLoggedIn -= new PersonEventHandler(this.contactList_ContactLoggedIn);
			this.contactList.ContactLoggedOut -= new PersonEventHandler(this.contactList_ContactLoggedOut);
			this.contactList.ContactAdded -= new PersonEventHandler(contactList_ContactAdded);
			this.contactList.ContactRemoved -= new PersonEventHandler(contactList_ContactRemoved);
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.contactsListBox = new System.Windows.Forms.ListBox();
			this.titleLbl = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// contactsListBox
			// 
			this.contactsListBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.contactsListBox.Location = new System.Drawing.Point(0, 16);
			this.contactsListBox.Name = "contactsListBox";
			this.contactsListBox.Size = new System.Drawing.Size(150, 134);
			this.contactsListBox.TabIndex = 0;
			// 
			// titleLbl
			// 
			this.titleLbl.Dock = System.Windows.Forms.DockStyle.Top;
			this.titleLbl.Location = new System.Drawing.Point(0, 0);
			this.titleLbl.Name = "titleLbl";
			this.titleLbl.Size = new System.Drawing.Size(150, 16);
			this.titleLbl.TabIndex = 1;
			this.titleLbl.Text = "Offline Contacts";
			// 
			// OfflineContactsTooltipView
			// 
			this.itemPanel.Controls.Add(this.titleLbl);
			this.itemPanel.Controls.Add(this.contactsListBox);
			this.Name = "OfflineContactsTooltipView";
			this.ResumeLayout(false);

		}

		public int OfflineCount
		{
			// Counts the box's entries, so it is only as current as the handlers have kept it.
			get{return this.contactsListBox.Items.Count;} 
		}

		private void InitialiseItems()
		{
			foreach(Person p in this.contactList.Contacts)
			{
				if(p.Status == "Offline")
				{
					this.contactsListBox.Items.Add(p);
				}
			}
		}

		private void contactList_ContactLoggedIn(object sender, PersonEventArgs e)
		{
			if(this.contactsListBox.Items.Contains(e.Person))
			{
				this.contactsListBox.Items.Remove(e.Person);
			}
		}

		private void contactList_ContactLoggedOut(object sender, PersonEventArgs e)
		{
			// A log-out for a person already listed changes nothing.
			if(!this.contactsListBox.Items.Contains(e.Person))
			{
				this.contactsListBox.Items.Add(e.Person);
			}
		}

		override public void Maximise()
		{
		}

		private void contactList_ContactAdded(object sender, PersonEventArgs e)
		{
			// A contact added while not offline stays out of the box until it logs out.
			if(e.Person.Status == "Offline")
			{
				this.contactsListBox.Items.Add(e.Person);
			}
		}
		private void contactList_ContactRemoved(object sender, PersonEventArgs e)
		{
			if(this.contactsListBox.Items.Contains(e.Person))
			{
				this.contactsListBox.Items.Remove(e.Person);
			}
		}
	}
}
