/*
 * Bar section titled Contacts that holds one ContactListGroup per contact list of the owner. It
 * subscribes to the owner's list-added and list-removed events only when the model raises Started.
 * It then creates a group for each newly added list and removes the matching group when a list is
 * removed. contactListsToGroups maps each list to its group. The tooltip is one
 * ContactsTooltipView made in the constructor and returned on every request.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using CbModel;
using BarInterface;
namespace CommunityBar
{
    /// <summary>
    /// Summary description for ContactsSection.
    /// </summary>
    public class ContactsSection : Section
    {
        private MainModel mainModel;
        private Hashtable contactListsToGroups;
        private ContactsTooltipView ttView;
        private System.ComponentModel.Container components = null;

        public ContactsSection(MainModel mainModel) : base()
        {
            InitializeComponent();
            this.mainModel = mainModel;
            this.Title = "Contacts";
            this.contactListsToGroups = new Hashtable();
            this.ttView = new ContactsTooltipView(this.mainModel);
            this.mainModel.Started += new EventHandler(mainModel_Started);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        private void mainModel_Started(object sender, EventArgs e)
        {
            this.mainModel.Owner.ContactListAdded += new ContactListEventHandler(Owner_ContactListAdded);
            this.mainModel.Owner.ContactListRemoved += new ContactListEventHandler(Owner_ContactListRemoved);
        }

        private void Owner_ContactListAdded(object sender, ContactListEventArgs e)
        {
            // A list that is already mapped is ignored, so a duplicate added event does not create
            // a second group.
            if (!contactListsToGroups.Contains(e.ContactList))
            {
                ContactListGroup clGroup = new ContactListGroup(this.mainModel, this, e.ContactList);
                this.contactListsToGroups.Add(e.ContactList, clGroup);
                AddGroup(clGroup);
            }
        }

        private void Owner_ContactListRemoved(object sender, ContactListEventArgs e)
        {
            // The Hashtable indexer gives null for an unmapped list, and Remove on a missing key
            // does nothing.
            ContactListGroup clGroup = (ContactListGroup)contactListsToGroups[e.ContactList];
            contactListsToGroups.Remove(e.ContactList);
            RemoveGroup(clGroup);
        }

        #region BarInterface.Section members
        public override TooltipView GetTooltipView()
        {
            return this.ttView;
        }
        #endregion
    }
}
