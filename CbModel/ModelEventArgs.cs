using System;
namespace CbModel{
	/// <summary>
	/// Carries the item whose change is being announced.
	/// </summary>
	public class ItemEventArgs:EventArgs{
		private Item item;

		public ItemEventArgs(Item item){
			this.item=item;
		}

		public Item Item{
			get{return item;}
		}
	}

	/// <summary>
	/// Carries the contact list whose change is being announced.
	/// </summary>
	public class ContactListEventArgs:EventArgs{
		private ContactList contactList;

		public ContactListEventArgs(ContactList contactList){
			this.contactList=contactList;
		}

		public ContactList ContactList{
			get{return contactList;}
		}
	}
}
