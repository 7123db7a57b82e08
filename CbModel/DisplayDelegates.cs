/*
 * Declares four event-handler delegates, each taking a sender and its matching item, person,
 * contact-list or place arguments.
 */
using SideItem;
namespace CbModel
{
	public delegate void ItemEventHandler(object sender, ItemEventArgs e);
	public delegate void PersonEventHandler(object sender, PersonEventArgs e);
	public delegate void ContactListEventHandler(object sender, ContactListEventArgs e);
	public delegate void PlaceEventHandler(object sender, PlaceEventArgs e);

}
