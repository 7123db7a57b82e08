/*
 * Provides the Places tooltip panel. A checked list shows every place in the model, ticked when
 * the owner is subscribed, and a text box creates a new place when Enter is pressed. Ticking or
 * unticking calls into the owner, and the owner's subscribe events tick or untick the list in
 * turn. Model place events are hooked at construction, while the owner's events wait for the
 * model's Started event.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BarInterface;
using CbModel;
using CommunityBar;

namespace CommunityBar
{
	public class PlacesTooltipView : TooltipView
	{
		MainModel model;

		private System.Windows.Forms.TextBox newPlaceTextBox;
		private System.Windows.Forms.CheckedListBox placeList;

		private System.ComponentModel.Container components = null;

		public PlacesTooltipView(MainModel model)
		{
			InitializeComponent();

			this.model = model;

			model.PlaceAdded += new PlaceEventHandler(model_PlaceAdded);
			model.PlaceRemoved += new PlaceEventHandler(model_PlaceRemoved);
			model.Started += new EventHandler(model_Started);

			SetTitle("Create and Join");
			SetMainColour(Color.White);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			model.PlaceAdded -= new PlaceEventHandler(model_PlaceAdded);
			model.PlaceRemoved -= new PlaceEventHandler(model_PlaceRemoved);
			model.Started -= new EventHandler(model_Started);

			// Owner may still be null if Started was never raised, and in that case the owner
			// handlers were never attached.
			if (null != model.Owner)
			{
				model.Owner.SubscribedPlace -= new PlaceEventHandler(Owner_SubscribedPlace);
				model.Owner.UnsubscribedPlace -= new PlaceEventHandler(Owner_UnsubscribedPlace);
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.newPlaceTextBox = new System.Windows.Forms.TextBox();
			this.placeList = new System.Windows.Forms.CheckedListBox();
			this.itemPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.focusTrackBar)).BeginInit();
			this.SuspendLayout();
			// 
			// itemPanel
			// 
			this.itemPanel.Controls.Add(this.placeList);
			this.itemPanel.Controls.Add(this.newPlaceTextBox);
			this.itemPanel.Name = "itemPanel";
			this.itemPanel.Size = new System.Drawing.Size(150, 152);
			// 
			// titlePanel
			// 
			this.titlePanel.Name = "titlePanel";
			// 
			// focusTrackBar
			// 
			this.focusTrackBar.Name = "focusTrackBar";
			this.focusTrackBar.Size = new System.Drawing.Size(112, 40);
			// 
			// newPlaceTextBox
			// 
			this.newPlaceTextBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.newPlaceTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.newPlaceTextBox.Location = new System.Drawing.Point(0, 0);
			this.newPlaceTextBox.Name = "newPlaceTextBox";
			this.newPlaceTextBox.Size = new System.Drawing.Size(148, 21);
			this.newPlaceTextBox.TabIndex = 0;
			this.newPlaceTextBox.Text = "Place";
			this.newPlaceTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.newPlaceTextBox_KeyUp);
			// 
			// placeList
			// 
			this.placeList.CheckOnClick = true;
			this.placeList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.placeList.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.placeList.Location = new System.Drawing.Point(0, 21);
			this.placeList.Name = "placeList";
			this.placeList.Size = new System.Drawing.Size(148, 116);
			this.placeList.TabIndex = 1;
			this.placeList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.placeList_ItemCheck);
			// 
			// PlacesTooltipView
			// 
			this.Name = "PlacesTooltipView";
			this.itemPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.focusTrackBar)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The list items are the Place objects themselves, so e.Index gives the place directly.
		/// The IsSubscribed checks make this a no-op when a check comes from the owner events below
		/// and the owner already has the matching state.
		/// </summary>
		private void placeList_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			Place place = (Place)placeList.Items[e.Index];
			if (e.NewValue == CheckState.Checked)
			{
				if (!model.Owner.IsSubscribed(place))
				{
					model.Owner.SubscribePlace(place);
				}
			}
			else if (e.NewValue == CheckState.Unchecked)
			{
				if (model.Owner.IsSubscribed(place))
				{
					// The dialog appears only when the owner is the last member. If they choose
					// Yes, the place is deleted and not unsubscribed. Any other answer falls
					// through to a plain unsubscribe.
					if ((place.NumPeople == 1) &&
						(MessageBox.Show("You are the last person subscribed to the Place called \"" + place.Name + "\".\n\nDo you want to delete this place?",
						 "Delete " + place.Name + " confirmation",
						 MessageBoxButtons.YesNo) == DialogResult.Yes))
					{
						place.Delete();
						return;
					}
					model.Owner.UnsubscribePlace(place);
				}
			}
		}

		private void model_PlaceAdded(object sender, PlaceEventArgs e)
		{
			// New places start checked only if the owner already belongs to them.
			placeList.Items.Add(e.Place, model.Owner.IsSubscribed(e.Place));
		}

		private void model_PlaceRemoved(object sender, PlaceEventArgs e)
		{
			placeList.Items.Remove(e.Place);
		}

		private void Owner_SubscribedPlace(object sender, PlaceEventArgs e)
		{
			// IndexOf returns -1 for a place not in the list, so events about unknown places are
			// ignored.
			int n = placeList.Items.IndexOf(e.Place);
			if (n > -1)
			{
				placeList.SetItemChecked(n, true);
			}
		}

		private void Owner_UnsubscribedPlace(object sender, PlaceEventArgs e)
		{
			int n = placeList.Items.IndexOf(e.Place);
			if (n > -1)
			{
				placeList.SetItemChecked(n, false);
			}
		}

		private void newPlaceTextBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// The typed text goes to the model as it stands. The box then returns to its default
			// "Place" text.
			if (e.KeyCode == Keys.Enter)
			{
				string text = newPlaceTextBox.Text;
				model.CreatePlace(text);
				newPlaceTextBox.Text = "Place";
			}
		}

		/// <summary>
		/// The owner exists only once the model has started, so the owner events are hooked here
		/// rather than in the constructor.
		/// </summary>
		private void model_Started(object sender, EventArgs e)
		{
			model.Owner.SubscribedPlace += new PlaceEventHandler(Owner_SubscribedPlace);
			model.Owner.UnsubscribedPlace += new PlaceEventHandler(Owner_UnsubscribedPlace);
		}
	}
}
