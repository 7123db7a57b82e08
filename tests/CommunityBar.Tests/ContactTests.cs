/*
 * Tests contact lists with the contactsMode switch on, using either two models logged in to one
 * Harness server or one model logged in twice. Changes travel through the server and come back as
 * events. Each test therefore attaches its handlers first and then waits with Harness.WaitFor, and
 * CreateList follows the same pattern for a new list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CbModel;
using GroupLab.Networking;
using Xunit;

namespace CommunityBar.Tests
{
	/// <summary>
	/// Contact lists in contacts mode, with two programs on one server.
	/// </summary>
	public class ContactTests
	{
		private static ContactList CreateList(MainModel model, string name)
		{
			ContactList list = null;
			// The handler is attached before the list is created because the list only arrives as
			// a ContactListAdded event after the round trip.
			model.Owner.ContactListAdded += delegate(object s, ContactListEventArgs e) { list = e.ContactList; };
			model.Owner.CreateContactList(name);
			Harness.WaitFor(() => list != null);
			return list;
		}

		[Fact]
		public void AContactListFollowsItsContactsLoggingInAndOut()
		{
			using (Harness h = new Harness())
			{
				// contactsMode is a private MainModel field that Harness.NewModel sets to true by
				// reflection.
				MainModel ann = h.Login("ann@example.org", "Ann", "contactsMode");
				MainModel bob = h.Login("bob@example.org", "Bob", "contactsMode");
				ContactList friends = CreateList(ann, "Friends");
				Assert.Equal("Friends", friends.Name);
				Assert.Equal("Ann", friends.Presence.Owner.DisplayName);
				ContactListGroup group = new ContactListGroup(ann, new ContactsSection(ann), friends);
				Label offline = Harness.Find<Label>(Harness.Find<OfflineContactsItem>(group));

				List<string> events = new List<string>();
				friends.ContactAdded += delegate(object s, PersonEventArgs e) { events.Add("added " + e.Person); };
				friends.ContactRemoved += delegate(object s, PersonEventArgs e) { events.Add("removed " + e.Person); };
				friends.ContactLoggedIn += delegate(object s, PersonEventArgs e) { events.Add("in " + e.Person); };
				friends.ContactLoggedOut += delegate(object s, PersonEventArgs e) { events.Add("out " + e.Person); };
				Person bobForAnn = null;
				// Ann's model learns of Bob only after his login reaches it, so the lookup repeats
				// until a Person named Bob appears.
				Harness.WaitFor(() => (bobForAnn = ann.People.Cast<Person>().FirstOrDefault(p => p.DisplayName == "Bob")) != null);
				friends.AddContact(bobForAnn);
				Harness.WaitFor(() => events.Count == 2);
				// Adding a contact who is already online gives two events: first the addition,
				// then his login.
				Assert.Equal(new[] { "added Bob", "in Bob" }, events);
				Assert.True(friends.IsContact(bobForAnn));
				Assert.NotNull(Harness.Find<ContactItem>(group));
				// Bob is online, so this view built for the list counts no one offline.
				OfflineContactsTooltipView closed = new OfflineContactsTooltipView(friends);
				Assert.Equal(0, closed.OfflineCount);
				closed.Dispose();

				bool presenceChanged = false;
				bobForAnn.PresenceChanged += delegate { presenceChanged = true; };
				Assert.Equal("Bob", bobForAnn.GetPresenceForOwner().Owner.DisplayName);
				// Bob putting Ann into a list of his own is what raises PresenceChanged on Ann's
				// Person for Bob.
				ContactList work = CreateList(bob, "Work");
				work.AddContact(bob.People.Cast<Person>().First(p => p.DisplayName == "Ann"));
				Harness.WaitFor(() => presenceChanged);

				// Stopping Bob's model ends his connection. Ann's list then reports him logged
				// out, drops his tile and counts him in the offline label.
				bob.Stop();
				Harness.WaitFor(() => events.Count == 3);
				Assert.Equal("out Bob", events[2]);
				Assert.Equal("Offline", bobForAnn.Status);
				Assert.Null(Harness.Find<ContactItem>(group));
				Assert.Equal("1 Offline", offline.Text);
				// The view disposed earlier is expected to keep its count of 0.
				Assert.Equal(0, closed.OfflineCount);
				friends.RemoveContact(bobForAnn);
				Harness.WaitFor(() => events.Count == 4);
				Assert.Equal("removed Bob", events[3]);
				Assert.False(friends.IsContact(bobForAnn));
			}
		}

		[Fact]
		public void AnOwnerActivatedAgainHearsEachInvitationOnce()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.Login("ann@example.org", "Ann", "contactsMode");
				Place lab = PlaceTests.Create(ann, ann, "Lab");
				bool active = false;
				ann.Owner.Activated += delegate { active = true; };
				ann.Owner.DeActivate();
				ann.Owner.Activate();
				Harness.WaitFor(() => active);

				int uninvited = 0;
				ann.Owner.UninvitedPlace += delegate { uninvited++; };
				SharedDictionary sd = h.Observe();
				sd[lab.Key + "/invited/1"] = PlaceTests.Invitation(ann, ann, lab);
				Harness.WaitFor(() => ann.Owner.IsInvited(lab));
				sd.Remove(lab.Key + "/invited/1");
				Harness.WaitFor(() => uninvited > 0);
				// Settle gives a second UninvitedPlace time to arrive before the count is checked
				// to be exactly 1.
				Harness.Settle();
				Assert.Equal(1, uninvited);
			}
		}

		[Fact]
		public void JoinedPlacesAndContactListsShowAgainAtTheNextLogin()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.Login("ann@example.org", "Ann", "contactsMode");
				CreateList(ann, "Friends");
				PlaceTests.Join(ann, PlaceTests.Create(ann, ann, "Library"));
				// Stopping logs Ann out. A second model then logs in with the same email and must
				// bring back the joined place and the list from the server.
				ann.Stop();

				MainModel again = h.NewModel("contactsMode");
				// Both sections are built before the new model is prompted and started.
				PlacesSection places = new PlacesSection(again);
				ContactsSection contacts = new ContactsSection(again);
				Harness.Prompt(again, "ann@example.org", "Ann", "AN", "localhost", h.Server.Port.ToString());
				again.Start();
				Harness.WaitFor(() => Harness.Find<PlaceGroup>(places) != null && Harness.Find<ContactListGroup>(contacts) != null);
				Assert.Equal("Library", Harness.Find<PlaceGroup>(places).Place.Name);
			}
		}
	}
}
