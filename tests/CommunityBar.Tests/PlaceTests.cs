/*
 * Checks the model against a running server set up by Harness: each test logs in one or two
 * MainModels, acts through one of them, and waits for events on the other before asserting. Create
 * returns the second model's Place, and Join then subscribes a model to it, so the tests chain the
 * helpers. Changes arrive asynchronously, so tests wait with Harness.WaitFor until a condition
 * holds, and they attach handlers before the call that triggers them. h.Observe returns a
 * SharedDictionary view of the server's keys, used to check stored entries and to post invitations
 * directly.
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
	/// Logging in, and creating, joining, leaving and deleting places, with two programs on one
	/// server.
	/// </summary>
	public class PlaceTests
	{
		/// <summary>
		/// Joins place for model and waits for the owner's SubscribedPlace; gives the joined place.
		/// </summary>
		public static Place Join(MainModel model, Place place)
		{
			Place joined = null;
			// The handler is attached before SubscribePlace so that a quick reply is not missed.
			model.Owner.SubscribedPlace += delegate(object s, PlaceEventArgs e) { joined = e.Place; };
			model.Owner.SubscribePlace(place);
			Harness.WaitFor(() => joined != null);
			return joined;
		}

		/// <summary>
		/// Creates a place from model, waits until other lists it, and gives other's Place.
		/// </summary>
		public static Place Create(MainModel model, MainModel other, string name)
		{
			Place added = null;
			// Matching on name keeps PlaceAdded events for other places from ending the wait.
			other.PlaceAdded += delegate(object s, PlaceEventArgs e) { if (e.Place.Name == name) added = e.Place; };
			model.CreatePlace(name);
			Harness.WaitFor(() => added != null);
			return added;
		}

		/// <summary>
		/// An invitation of invitee into place, posted by owner.
		/// </summary>
		public static Map Invitation(MainModel invitee, MainModel owner, Place place)
		{
			// AnInvitationShowsThePlaceUntilItIsRemoved stores this map under place.Key +
			// "/invited/1".
			Map invitation = new Map();
			invitation["invitee"] = invitee.Owner.Key;
			invitation["type"] = "Presence";
			invitation["owner"] = owner.Owner.Key;
			invitation["place"] = place.Key;
			return invitation;
		}

		[Fact]
		public void LogInShowsTheOwnerOnlineUntilTheModelStops()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.Login("ann@example.org", "Ann");
				MainModel bob = h.Login("bob@example.org", "Bob");
				Assert.Equal("Ann", ann.Owner.DisplayName);
				Assert.Contains(ann.People.Cast<Person>(), p => ReferenceEquals(p, ann.Owner));

				Person annForBob = null;
				// The assignment inside the lambda keeps the Person that was found for the asserts
				// below; bob learns of ann only after a delay.
				Harness.WaitFor(() => (annForBob = bob.People.Cast<Person>().FirstOrDefault(p => p.DisplayName == "Ann")) != null);
				Assert.Equal("Online", annForBob.Status);
				bool changed = false;
				// The handler is subscribed before Stop so that the status change to Offline is
				// caught.
				annForBob.StatusChanged += delegate { changed = true; };
				ann.Stop();
				Harness.WaitFor(() => changed);
				Assert.Equal("Offline", annForBob.Status);
			}
		}

		[Fact]
		public void InitialsAreCutToTwoLetters()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.NewModel();
				Harness.Prompt(ann, "ann@example.org", "Ann", "ABC", "localhost", h.Server.Port.ToString());
				ann.Start();
				// Three initials were given at the prompt, and two are expected under the person's
				// info key.
				Assert.Equal("AB", ((Map)h.Observe()["/people/ann@example.org/info"])["initials"]);
			}
		}

		[Fact]
		public void AFailedOrLostConnectionStopsTheModel()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.Login("ann@example.org", "Ann");
				bool stopped = false;
				ann.Stopped += delegate { stopped = true; };
				h.Server.Stop();
				Harness.WaitFor(() => stopped);

				// The flag is reset and no wait is used: with the server stopped, Stopped must be
				// raised before Start returns.
				stopped = false;
				Assert.Equal(DialogResult.OK, Harness.Prompt(ann, "ann@example.org", "Ann", "An", "localhost", h.Server.Port.ToString()));
				ann.Start();
				Assert.True(stopped);
			}
		}

		[Fact]
		public void APlaceIsCreatedJoinedLeftAndDeletedForEveryone()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.Login("ann@example.org", "Ann");
				MainModel bob = h.Login("bob@example.org", "Bob");
				Place lab = Create(ann, bob, "Lab");
				// Creating a place also stores a colour map under its key, and deleting the place
				// removes that map.
				Assert.NotNull(h.Observe()[lab.Key + "/colour"] as Map);
				// lab is bob's view of the place; it reports 1 as soon as Join for ann returns.
				Assert.Equal(0, lab.NumPeople);

				Place annLab = Join(ann, lab);
				Assert.True(ann.Owner.IsSubscribed(lab));
				Assert.Equal(1, lab.NumPeople);
				List<string> joined = new List<string>(), left = new List<string>();
				annLab.PersonSubscribed += delegate(object s, PersonEventArgs e) { joined.Add(e.Person.DisplayName); };
				annLab.PersonUnsubscribed += delegate(object s, PersonEventArgs e) { left.Add(e.Person.DisplayName); };

				Join(bob, lab);
				Harness.WaitFor(() => joined.Contains("Bob"));
				// Sorting by name makes the comparison independent of list order.
				Assert.Equal(new[] { "Ann", "Bob" }, annLab.People.Cast<Person>().Select(p => p.DisplayName).OrderBy(n => n));
				bool bobLeft = false;
				bob.Owner.UnsubscribedPlace += delegate { bobLeft = true; };
				bob.Owner.UnsubscribePlace(lab);
				Harness.WaitFor(() => bobLeft && left.Contains("Bob"));
				Assert.False(bob.Owner.IsSubscribed(lab));

				bool removed = false, annLeft = false;
				// removed reflects only the latest PlaceRemoved, so it is true when that event was
				// for lab.
				bob.PlaceRemoved += delegate(object s, PlaceEventArgs e) { removed = e.Place.Equals(lab); };
				ann.Owner.UnsubscribedPlace += delegate { annLeft = true; };
				// Deleting through ann's Place removes it for bob, through PlaceRemoved, and ends
				// ann's membership, through UnsubscribedPlace.
				annLab.Delete();
				Harness.WaitFor(() => removed && annLeft);
				Assert.False(h.Observe().Contains(lab.Key + "/colour"));
			}
		}

		[Fact]
		public void PlaceFocusIsKeptWithTheOwnersMembership()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.Login("ann@example.org", "Ann");
				MainModel bob = h.Login("bob@example.org", "Bob");
				Place lab = Create(ann, bob, "Lab");
				// A new place starts at focus 100.
				Assert.Equal(100, lab.Focus);
				Place annLab = Join(ann, lab);
				Join(bob, lab);
				bool changed = false;
				annLab.FocusChanged += delegate { changed = true; };
				annLab.Focus = 40;
				Assert.True(changed);
				Assert.Equal(40, annLab.Focus);
				// Setting 40 on ann's Place leaves bob's lab at 100, so focus belongs to each
				// owner's membership.
				Assert.Equal(100, lab.Focus);
			}
		}

		[Fact]
		public void AnInvitationShowsThePlaceUntilItIsRemoved()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.Login("ann@example.org", "Ann");
				MainModel bob = h.Login("bob@example.org", "Bob");
				Place lab = Create(ann, bob, "Lab");
				Join(ann, lab);
				Place invited = null;
				bool uninvited = false;
				bob.Owner.InvitedPlace += delegate(object s, PlaceEventArgs e) { invited = e.Place; };
				bob.Owner.UninvitedPlace += delegate { uninvited = true; };

				SharedDictionary sd = h.Observe();
				// The invitation is written straight into the shared dictionary; bob's model picks
				// it up from there, and removing the key withdraws it.
				sd[lab.Key + "/invited/1"] = Invitation(bob, ann, lab);
				Harness.WaitFor(() => invited != null);
				Assert.True(bob.Owner.IsInvited(lab));
				Assert.Equal("Ann", bob.Owner.Invitation(lab).Owner.DisplayName);

				sd.Remove(lab.Key + "/invited/1");
				Harness.WaitFor(() => uninvited);
				Assert.False(bob.Owner.IsInvited(lab));
			}
		}
	}
}
