/*
 * Drives the program's bar and its windows against a Harness server. Tests either start the whole
 * CommunityBar, answering its login dialog through the registry and a timer, or log a MainModel in
 * and build a MainBar, PlacesSection and PlaceGroup by hand with Tile. User actions are made by
 * invoking controls' protected On methods through Harness.Raise, or by PerformClick. Every check
 * that depends on a server round trip goes through Harness.WaitFor, which pumps this thread's
 * message loop for up to ten seconds. What the programs stored is read back over a separate plain
 * connection from Harness.Observe.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BarInterface;
using CbModel;
using GroupLab.Networking;
using Item = CbModel.Item;
using Xunit;

namespace CommunityBar.Tests
{
	/// <summary>
	/// The program's bar, its sections, groups, tiles and tooltips, over a model on one server.
	/// </summary>
	public class BarTests
	{
		[Fact]
		public void TheProgramLogsInCreatesAndJoinsAPlaceThroughItsBar()
		{
			using (Harness h = new Harness())
			{
				// This must come before the bar is built. AnswerLogin stores these values in the
				// registry, where the login dialog reads them, and arms a timer that presses the
				// dialog's accept button once the dialog is visible.
				Harness.AnswerLogin("ann@example.org", "Ann", "AN", "localhost", h.Server.Port.ToString());
				CommunityBar bar = new CommunityBar();
				bar.Show();
				PlacesSection places = null;
				// The section appears only after login completes, so the assignment inside the
				// condition both waits for it and captures it.
				Harness.WaitFor(() => (places = Harness.Find<PlacesSection>(bar)) != null);
				Harness.Raise(Harness.Find<Label>(places), "OnClick", EventArgs.Empty);
				PlacesTooltipView view = Harness.Shown<PlacesTooltipView>();
				TextBox name = Harness.Find<TextBox>(view);
				name.Text = "Lab";
				// Enter in the name box creates the place. The wait below expects exactly one
				// entry for it in the list, and checking that entry joins the place.
				Harness.Raise(name, "OnKeyUp", new KeyEventArgs(Keys.Enter));
				CheckedListBox list = Harness.Find<CheckedListBox>(view);
				Harness.WaitFor(() => list.Items.Count == 1);
				list.SetItemChecked(0, true);

				PlaceGroup group = null;
				// Both the group and its item tile must exist before the tile's label can be read.
				Harness.WaitFor(() => (group = Harness.Find<PlaceGroup>(places)) != null && Harness.Find<ItemItem>(group) != null);
				Assert.Equal("Lab", group.Place.Name);
				// The new place's only item is the member's presence tile, whose label gives the
				// display name and status on two lines.
				Assert.Equal("Ann\nOnline", Harness.Find<ItemItem>(group).Controls.OfType<Label>().Single().Text);
				bar.Close();
			}
		}

		[Fact]
		public void TheBarOffersToConnectAgainWhenNoServerAnswers()
		{
			using (Harness h = new Harness())
			{
				// Stopping the listener first leaves nothing accepting on the port. The bar's
				// connection attempt therefore fails, and the bar must offer the enabled reconnect
				// button.
				h.Server.Stop();
				Harness.AnswerLogin("ann@example.org", "Ann", "AN", "localhost", h.Server.Port.ToString());
				CommunityBar bar = new CommunityBar();
				bar.Show();
				Harness.WaitFor(() => Harness.Find<Button>(bar, b => b.Text == "Disconnected. Connect?" && b.Enabled) != null);
				bar.Close();
			}
		}

		/// <summary>
		/// A bar showing model's group for place, and the tile the group made for its only item.
		/// </summary>
		private static ItemItem Tile(MainModel model, Place place, out PlaceGroup group)
		{
			MainBar bar = new MainBar();
			PlacesSection section = new PlacesSection(model);
			group = new PlaceGroup(model, section, place);
			bar.AddSection(section);
			section.AddGroup(group);
			bar.Show();
			ItemItem tile = null;
			// An out parameter cannot be used inside a lambda, so the wait captures this local
			// copy instead.
			PlaceGroup shown = group;
			Harness.WaitFor(() => (tile = Harness.Find<ItemItem>(shown)) != null);
			return tile;
		}

		[Fact]
		public void TheStudyLogRecordsWhatThePersonDoesWhenItIsOn()
		{
			using (Harness h = new Harness())
			{
				// Harness.NewModel sets these private switch fields to true by reflection. Without
				// them the log stays empty, as the next test checks.
				MainModel ann = h.Login("ann@example.org", "Ann", "logSD", "eventQuestions");
				Place lab = PlaceTests.Join(ann, PlaceTests.Create(ann, ann, "Lab"));
				PlaceGroup group;
				ItemItem tile = Tile(ann, lab, out group);

				Harness.Raise(tile.Controls.OfType<Label>().Single(), "OnClick", EventArgs.Empty);
				ItemTooltipView itemView = Harness.Shown<ItemTooltipView>();
				TrackBar slider = Harness.Find<TrackBar>(itemView);
				// Setting Value alone raises no Scroll event, so OnScroll is invoked as well. The
				// tile's height then follows the slider, 30 here.
				slider.Value = 30;
				Harness.Raise(slider, "OnScroll", EventArgs.Empty);
				Assert.Equal(30, tile.Height);
				Harness.Find<Button>(itemView, b => b.Text == "Lock").PerformClick();
				Harness.Find<Button>(itemView, b => b.Text == "Max").PerformClick();
				Harness.Find<Button>(itemView, b => b.Text == "Locked").PerformClick();
				// The item tooltip must be gone before the place tooltip steps begin.
				Harness.WaitFor(() => Harness.Shown<ItemTooltipView>() == null);

				PlaceTooltipView placeView = (PlaceTooltipView)group.GetTooltipView();
				TrackBar placeSlider = Harness.Find<TrackBar>(placeView, t => t.Name == "placeFocusTrackBar");
				placeSlider.Value = 60;
				Harness.Raise(placeSlider, "OnScroll", EventArgs.Empty);
				Harness.Raise(Harness.Find<Button>(placeView, b => b.Text == "Chat"), "OnClick", EventArgs.Empty);
				placeView.Dispose();
				group.ShowSeparate();
				Harness.Shown<PlaceTooltipView>().FindForm().Close();
				Harness.Raise(tile.Controls.OfType<Button>().Single(), "OnClick", EventArgs.Empty);

				// There is one action per step above, in the same order. For example, Lock and
				// Locked each give LockChange, and the Chat button gives CreateItem.
				string[] expected = { "DisplayTooltip", "FocusChange", "LockChange", "DisplaySeparate", "LockChange", "CloseTooltip",
					"PlaceTooltipDisplay", "PlaceFocus", "CreateItem", "PlaceTooltipDispose", "PlaceSeparateDisplay",
					"PlaceSeparateClose", "CloseTile" };
				SharedDictionary sd = h.Observe();
				// Log entries arrive over the network, so the test waits for at least as many as
				// expected before comparing them all.
				Harness.WaitFor(() => sd.Contains("/log") && ((SharedDictionary.Vector)sd["/log"]).Count >= expected.Length);
				SharedDictionary.Vector log = (SharedDictionary.Vector)sd["/log"];
				Assert.Equal(expected, Enumerable.Range(0, log.Count).Select(i => (string)((Map)log[i])["action"]));
				// Entry 1 is the FocusChange from the slider, so it carries the owner's key and
				// the value 30 set above.
				Map focus = (Map)log[1];
				Assert.Equal(new object[] { ann.Owner.Key, 30 }, new[] { focus["person"], focus["value"] });
			}
		}

		[Fact]
		public void NothingIsLoggedWhenTheSwitchesAreOff()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.Login("ann@example.org", "Ann");
				Place lab = PlaceTests.Join(ann, PlaceTests.Create(ann, ann, "Lab"));
				PlaceGroup group;
				ItemItem tile = Tile(ann, lab, out group);
				Harness.Raise(tile.Controls.OfType<Label>().Single(), "OnClick", EventArgs.Empty);
				group.GetTooltipView().Dispose();
				tile.FindForm().Close();
				// Absence cannot be waited for, so the message loop runs for 300 ms to let any
				// stray log write arrive before the check.
				Harness.Settle();
				Assert.False(h.Observe().Contains("/log"));
			}
		}

		[Fact]
		public void APlaceViewShowsAnItemAddedAfterItsOnlyItemWasRemoved()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.Login("ann@example.org", "Ann");
				Place lab = PlaceTests.Join(ann, PlaceTests.Create(ann, ann, "Lab"));
				PlaceGroup group;
				Tile(ann, lab, out group);
				// The view is opened while the place has one item. Removing that item empties the
				// view, and the later additions check that it fills again.
				PlaceTooltipView view = (PlaceTooltipView)group.GetTooltipView();
				lab.Items.Cast<Item>().Single().Delete();
				Harness.WaitFor(() => lab.Items.Count == 0);

				lab.CreateItem("Chat");
				Harness.WaitFor(() => Harness.Find<ChatItem.Transient>(view) != null);
				Assert.Equal(450, view.Width);

				// The first of two items goes, and a new one takes its place beside the second.
				lab.CreateItem("Presence");
				Harness.WaitFor(() => Harness.Find<Label>(view, l => l.Text == "Ann\nOnline") != null);
				lab.Items.Cast<Item>().Single(i => i.Type == "Chat").Delete();
				Harness.WaitFor(() => Harness.Find<ChatItem.Transient>(view) == null);
				lab.CreateItem("Chat");
				Harness.WaitFor(() => Harness.Find<ChatItem.Transient>(view) != null);
				group.FindForm().Close();
			}
		}

		[Fact]
		public void AJoinedInvitationStaysOnTheBarWhenTheInvitationGoes()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.Login("ann@example.org", "Ann");
				MainModel bob = h.NewModel();
				// Unlike Login, this model is prompted and started by hand, so the section exists
				// before the model starts. Prompt answers the login dialog the same way Login
				// does.
				PlacesSection places = new PlacesSection(bob);
				Harness.Prompt(bob, "bob@example.org", "Bob", "BO", "localhost", h.Server.Port.ToString());
				bob.Start();
				Place lab = PlaceTests.Join(ann, PlaceTests.Create(ann, ann, "Lab"));
				bool uninvited = false;
				bob.Owner.UninvitedPlace += delegate { uninvited = true; };
				SharedDictionary sd = h.Observe();
				// The invitation is written straight into the server from the observer connection,
				// under the place's key. Bob's section then shows a group for it.
				sd[lab.Key + "/invited/1"] = PlaceTests.Invitation(bob, ann, lab);
				Harness.WaitFor(() => Harness.Find<PlaceGroup>(places) != null);

				PlaceTests.Join(bob, lab);
				// Removing the invitation after joining raises UninvitedPlace, yet the group must
				// stay because the place is now joined.
				sd.Remove(lab.Key + "/invited/1");
				Harness.WaitFor(() => uninvited);
				Assert.Equal("Lab", Harness.Find<PlaceGroup>(places).Place.Name);
			}
		}

		[Fact]
		public void ATileGrowsWithChatImportanceAndScalesWithThePlaceFocus()
		{
			using (Harness h = new Harness())
			{
				MainModel ann = h.Login("ann@example.org", "Ann");
				MainModel bob = h.Login("bob@example.org", "Bob");
				Place lab = PlaceTests.Create(ann, bob, "Lab");
				Place annLab = PlaceTests.Join(ann, lab), bobLab = PlaceTests.Join(bob, lab);
				PlaceGroup group;
				bobLab.CreateItem("Chat");
				Tile(ann, annLab, out group);
				ItemItem tile = null;
				Harness.WaitFor(() => (tile = Harness.Find<ItemItem>(group, t => t.Controls.OfType<ChatItem.Tile>().Any())) != null);
				// The tile starts at 50 with the place at its starting focus. Setting the place
				// focus to 50 is expected to give 25.
				Assert.Equal(50, tile.UserFocus);
				annLab.Focus = 50;
				Assert.Equal(25, tile.UserFocus);
				// Three steps of about half a pixel each add up to one.
				annLab.Focus = 51;
				annLab.Focus = 52;
				annLab.Focus = 53;
				Assert.Equal(26, tile.UserFocus);

				// Starting at 95, the single message below must bring the tile to the 100 the wait
				// expects.
				tile.UserFocus = 95;
				Control send = bobLab.Items.Cast<Item>().Single(i => i.Type == "Chat").GetTransientFocus(new System.Drawing.Size(150, 150));
				// The send view must be in a shown window before its text box and button respond.
				h.Window.Controls.Add(send);
				h.Window.Show();
				Harness.Find<RichTextBox>(send, b => !b.ReadOnly).Text = "hello";
				Harness.Find<Button>(send).PerformClick();
				Harness.WaitFor(() => tile.UserFocus == 100);
				tile.FindForm().Close();
			}
		}
	}
}
