/*
 * Tests items posted into a shared place. JoinedPlace logs in two models and joins both to one new
 * place, returning each model's own Place object: index 0 for the first model and 1 for the
 * second. An item created through one Place reaches the other through the Harness server, so every
 * check waits with Harness.WaitFor. Settle is used where a second, unwanted arrival must be ruled
 * out.
 */
using System.Linq;
using System.Windows.Forms;
using CbModel;
using ChatItem;
using Xunit;

namespace CommunityBar.Tests
{
	/// <summary>
	/// Chat and presence items posted into a place, with two programs on one server.
	/// </summary>
	public class ItemTests
	{
		/// <summary>
		/// Ann and Bob both joined to a new place; gives each one's joined Place.
		/// </summary>
		private static Place[] JoinedPlace(Harness h, out MainModel ann, out MainModel bob)
		{
			ann = h.Login("ann@example.org", "Ann");
			bob = h.Login("bob@example.org", "Bob");
			Place lab = PlaceTests.Create(ann, bob, "Lab");
			return new Place[] { PlaceTests.Join(ann, lab), PlaceTests.Join(bob, lab) };
		}

		[Fact]
		public void AChatMessageSentInOneProgramShowsInTheOther()
		{
			using (Harness h = new Harness())
			{
				MainModel ann, bob;
				Place[] lab = JoinedPlace(h, out ann, out bob);
				lab[0].CreateItem("Chat");
				Harness.WaitFor(() => lab[0].Items.Count == 1 && lab[1].Items.Count == 1);
				Item annChat = lab[0].Items.Cast<Item>().Single(), bobChat = lab[1].Items.Cast<Item>().Single();
				Assert.Equal("Chat", bobChat.Type);
				// The creator's copy is the master one; the copy received from the server is not.
				Assert.True(annChat.Master);
				Assert.False(bobChat.Master);
				int importance = 0;
				bobChat.ImportanceChangedUp += delegate(object s, SideItem.ChangeEventArgs e) { importance = e.Importance; };
				// Bob's tile and view are taken before the message is sent, so the test sees them
				// update.
				Control bobTile = bobChat.GetTile(50);
				Control bobView = bobChat.GetTransientFocus(new System.Drawing.Size(150, 150));

				Control annView = annChat.GetTransientFocus(new System.Drawing.Size(150, 150));
				// Ann's view must be in a shown window before its text box and button respond.
				h.Window.Controls.Add(annView);
				h.Window.Show();
				Harness.Find<RichTextBox>(annView, b => !b.ReadOnly).Text = "hello Bob";
				Harness.Find<Button>(annView).PerformClick();

				// Bob's copy reports the message through ImportanceChangedUp, and the test expects
				// an importance of 10.
				Harness.WaitFor(() => importance == 10);
				Assert.Contains("hello Bob", Harness.Find<RichTextBox>(bobView).Text);
				// The receiver's tile takes the place's new-message colour, while the sender's
				// tile stays on the base colour.
				Assert.Equal(lab[1].Colour.NewColour, Harness.Find<Label>(bobTile).BackColor);
				Assert.Equal(lab[0].Colour.BaseColour, Harness.Find<Label>(annChat.GetTile(50)).BackColor);

				// The chat is stopped, as when it is removed, while its view is still open.
				bobChat.StopItem();
				bobView.Dispose();
				// A view requested from the stopped chat must still be built and disposed without
				// error.
				bobChat.GetTransientFocus(new System.Drawing.Size(150, 150)).Dispose();
			}
		}

		[Fact]
		public void TheChatWindowListsMembersAsTheyJoinAndGoOffline()
		{
			using (Harness h = new Harness())
			{
				MainModel ann, bob;
				Place[] lab = JoinedPlace(h, out ann, out bob);
				lab[0].CreateItem("Chat");
				Harness.WaitFor(() => lab[0].Items.Count == 1);
				lab[0].Items.Cast<Item>().Single().SeparateItem();
				TreeView people = Harness.Find<TreeView>(Harness.Shown<Separate>());
				// The tree's first node holds two groups, online first and offline second. The
				// names function sorts and joins their children, so the order of arrival does not
				// matter.
				TreeNode online = people.Nodes[0].Nodes[0], offline = people.Nodes[0].Nodes[1];
				System.Func<TreeNode, string> names = n => string.Join(",", n.Nodes.Cast<TreeNode>().Select(p => p.Text).OrderBy(t => t));
				Assert.Equal("Ann,Bob", names(online));

				MainModel cat = h.Login("cat@example.org", "Cat");
				PlaceTests.Join(cat, lab[0]);
				Harness.WaitFor(() => names(online) == "Ann,Bob,Cat");
				bob.Stop();
				cat.Stop();
				Harness.WaitFor(() => names(offline) == "Bob,Cat");
				Assert.Equal("Ann", names(online));
				Harness.Shown<Separate>().Close();
			}
		}

		[Fact]
		public void APresenceIsPostedOncePerMemberAndShowsWhetherTheyAreOnline()
		{
			using (Harness h = new Harness())
			{
				MainModel ann, bob;
				Place[] lab = JoinedPlace(h, out ann, out bob);
				lab[1].CreateItem("Presence");
				// Creating the presence twice for the same member must still yield one item on the
				// other side. Settle gives a second item time to appear before the count is
				// checked.
				lab[1].CreateItem("Presence");
				Harness.WaitFor(() => lab[0].Items.Count == 1);
				Harness.Settle();
				Assert.Single(lab[0].Items);
				Label tile = (Label)lab[0].Items.Cast<Item>().Single().GetTile(50);
				Assert.Equal("Bob\nOnline", tile.Text);

				bob.Stop();
				Harness.WaitFor(() => tile.Text == "Bob\nOffline");
			}
		}

		[Fact]
		public void LeavingAPlaceTakesTheMembersPresenceWithIt()
		{
			using (Harness h = new Harness())
			{
				MainModel ann, bob;
				Place[] lab = JoinedPlace(h, out ann, out bob);
				lab[1].CreateItem("Presence");
				lab[1].CreateItem("Chat");
				Harness.WaitFor(() => lab[0].Items.Count == 2);
				Item removed = null;
				lab[0].ItemRemoved += delegate(object s, ItemEventArgs e) { removed = e.Item; };
				// Leaving the place removes only the leaver's presence; the chat item stays.
				bob.Owner.UnsubscribePlace(lab[1]);
				Harness.WaitFor(() => removed != null);
				Assert.Equal("Presence", removed.Type);
				Assert.Equal("Chat", lab[0].Items.Cast<Item>().Single().Type);
			}
		}
	}
}
