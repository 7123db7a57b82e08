/*
 * Bar group for one contact list. It starts with an offline-count item and an owner presence item,
 * then adds a ContactItem when a contact logs in and removes that item when the contact logs out.
 * contactItems maps each person's Key to its item, so one key gets at most one item and a log-out
 * can find the item to remove. Its tooltip is a new ContactListTooltipView on each request.
 */
using System;
using System.Collections;
using System.ComponentModel;
using SideItem;
using CbModel;
using BarInterface;
namespace CommunityBar
{
    /// <summary>
    /// Summary description for ContactListGroup.
    /// </summary>
    public class ContactListGroup : Group
    {
        /// <summary>
        /// Person Key to ContactItem, for the contacts currently shown.
        /// </summary>
        private Hashtable contactItems;
        private MainModel mainModel;
        private ContactList contactList;
        private OwnerPresenceItem myPresence;
        private OfflineContactsItem offlineItem;
        private System.ComponentModel.Container components = null;

        public ContactListGroup(MainModel mainModel, Section section, ContactList contactList)
            : base()
        {
            InitializeComponent();
            this.contactItems = new Hashtable();
            this.mainModel = mainModel;
            this.Section = section;
            this.contactList = contactList;
            this.Title = this.contactList.Name;
            this.offlineItem = new OfflineContactsItem(this);
            AddItem(this.offlineItem);
            this.myPresence = new OwnerPresenceItem(this);
            AddItem(this.myPresence);
            this.contactList.ContactLoggedIn += new PersonEventHandler(contactList_ContactLoggedIn);
            this.contactList.ContactLoggedOut += new PersonEventHandler(contactList_ContactLoggedOut);
        }

        public ContactList ContactList
        {
            get
            {
                return this.contactList;
            }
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

        #region Event Handlers

        private void contactList_ContactLoggedIn(object sender, PersonEventArgs e)
        {
            // A repeated log-in for a key already present is ignored, so a contact never gets two
            // items.
            if (!this.contactItems.Contains(e.Person.Key))
            {
                ContactItem item = new ContactItem(this, e.Person);
                this.contactItems.Add(e.Person.Key, item);
                AddItem(item);
            }
        }
        private void contactList_ContactLoggedOut(object sender, PersonEventArgs e)
        {
            // A log-out for a contact that has no item does nothing.
            if (contactItems.Contains(e.Person.Key))
            {
                ContactItem item = (ContactItem)this.contactItems[e.Person.Key];
                this.contactItems.Remove(e.Person.Key);
                RemoveItem(item);
            }
        }
        #endregion

        #region BarInterface.Group members

        public override TooltipView GetTooltipView()
        {
            // Built anew on each call rather than kept in a field.
            return new ContactListTooltipView(this.mainModel, this.contactList);
        }
        #endregion
    }
}
