/*
 * Form listing every person in the model except the owner in a checked list. Contacts of the given
 * list are checked and kept at the top, and everyone else is unchecked below them. Checking or
 * unchecking a person moves that person to the other block and adds them to, or removes them from,
 * the contact list. checkActive lets the handler skip the ItemCheck raised by AddContact's own
 * SetItemChecked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CbModel;
namespace CommunityBar
{
	/// <summary>
	/// Summary description for ManageContactsForm.
	/// </summary>
	public class ManageContactsForm : System.Windows.Forms.Form
	{
		private CbModel.MainModel mainModel;
		private System.Windows.Forms.CheckedListBox contactsCheckedListBox;
		private System.Windows.Forms.Label instrLbl;
		private System.Windows.Forms.Button okBtn;
		private CbModel.ContactList contactList;
		/// <summary>
		/// False only between AddContact's SetItemChecked and the ItemCheck it raises, which sets
		/// it back to true.
		/// </summary>
		private bool checkActive;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ManageContactsForm(MainModel mainModel, ContactList contactList)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.mainModel = mainModel;
			this.contactList = contactList;
			this.checkActive = true;
			this.Text = "Manage Contact List: "+this.contactList.Name;
			this.ListContacts();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.contactsCheckedListBox = new System.Windows.Forms.CheckedListBox();
			this.instrLbl = new System.Windows.Forms.Label();
			this.okBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// contactsCheckedListBox
			// 
			this.contactsCheckedListBox.Location = new System.Drawing.Point(8, 32);
			this.contactsCheckedListBox.Name = "contactsCheckedListBox";
			this.contactsCheckedListBox.Size = new System.Drawing.Size(208, 199);
			this.contactsCheckedListBox.TabIndex = 0;
			this.contactsCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.contactsCheckedListBox_ItemCheck);
			// 
			// instrLbl
			// 
			this.instrLbl.Dock = System.Windows.Forms.DockStyle.Top;
			this.instrLbl.Location = new System.Drawing.Point(0, 0);
			this.instrLbl.Name = "instrLbl";
			this.instrLbl.Size = new System.Drawing.Size(232, 23);
			this.instrLbl.TabIndex = 1;
			this.instrLbl.Text = "Select Contacts";
			// 
			// okBtn
			// 
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.Location = new System.Drawing.Point(72, 240);
			this.okBtn.Name = "okBtn";
			this.okBtn.TabIndex = 2;
			this.okBtn.Text = "OK";
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// ManageContactsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(232, 269);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.instrLbl);
			this.Controls.Add(this.contactsCheckedListBox);
			this.Name = "ManageContactsForm";
			this.Text = "Manage Contact List:";
			this.ResumeLayout(false);

		}
		#endregion

		private void ListContacts()
		{
			foreach(Person p in this.mainModel.People)
			{
				if(p != this.mainModel.Owner)
				{
					if(this.contactList.IsContact(p))
					{
						this.AddContact(p);
					}
					else
					{
						this.AddNonContact(p);
					}
				}
			}
		}
		private void AddContact(Person p)
		{
			// Contacts are inserted at index 0, which keeps them above non-contacts, since
			// AddNonContact appends.
			this.contactsCheckedListBox.Items.Insert(0, p);
			this.checkActive = false;
			this.contactsCheckedListBox.SetItemChecked(0, true);
		}
		private void AddNonContact(Person p)
		{
			this.contactsCheckedListBox.Items.Add(p, CheckState.Unchecked);
		}
		private void contactsCheckedListBox_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			if(this.checkActive)
			{
				Person p = (Person)this.contactsCheckedListBox.Items[e.Index];
				// Both neighbours are read before the list is changed below.
				bool tailContact = this.contactsCheckedListBox.CheckedIndices.Contains(e.Index-1);
				bool headContact = this.contactsCheckedListBox.CheckedIndices.Contains(e.Index+1);
				if(e.CurrentValue == CheckState.Unchecked)
				{
					this.contactsCheckedListBox.Items.Remove(p);
					this.AddContact(p);
					if(e.Index == 0)
					{
						
						e.NewValue = CheckState.Checked;
					}
					else
					{
						// After p leaves e.Index and is reinserted at 0, the item at e.Index is
						// the one that used to be at e.Index-1. The box applies NewValue to that
						// index, so NewValue copies that neighbour's old state. For example,
						// checking index 3 moves p to 0, and index 3 then holds the old index 2.
						if(tailContact)
						{
							e.NewValue = CheckState.Checked;
						}
						else
						{
							e.NewValue = CheckState.Unchecked;
						}
					}
					this.contactList.AddContact(p);
				}
				else
				{
					if(CheckState.Checked == e.CurrentValue)
					{
						this.contactsCheckedListBox.Items.Remove(p);
						this.AddNonContact(p);
						// Removing p and appending it shifts the old e.Index+1 item into e.Index,
						// so NewValue keeps that item's state.
						if(headContact)
						{
							e.NewValue = CheckState.Checked;
						}
						else
						{
							e.NewValue = CheckState.Unchecked;
						}
						this.contactList.RemoveContact(p);
					}
				}
			}
			else
			{
				this.checkActive = true;
			}
		}

		private void okBtn_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
