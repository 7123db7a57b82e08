/*
 * Lists the places the owner has joined or been invited to, one PlaceGroup each, and keeps the
 * list in step with the owner's subscribe and invite events. The owner's events are hooked only
 * when the model raises Started. An invited place's group is promoted into the joined set when the
 * owner subscribes to it, so the same group object is kept rather than rebuilt.
 */
using System;
using System.Collections;
using System.ComponentModel;
using SideItem;
using System.Windows.Forms;
using CommunityBar;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class PlacesSection : Section
	{
		MainModel model;
		/// <summary>
		/// placesToGroups holds groups for joined places, and invitationPlacesToGroups holds groups
		/// still showing an invitation. A place is meant to be in only one of the two maps at a
		/// time.
		/// </summary>
		Hashtable placesToGroups, invitationPlacesToGroups;

		PlacesTooltipView ttView;

		private System.ComponentModel.Container components = null;

		public PlacesSection(MainModel model)
		{
			InitializeComponent();

			this.model = model;

			Title = "Places";

			placesToGroups = new Hashtable();
			invitationPlacesToGroups = new Hashtable();

			// One tooltip view is built here and returned on every hover.
			ttView = new PlacesTooltipView(this.model);

			this.model.Started += new EventHandler(model_Started);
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

			model.Started -= new EventHandler(model_Started);

			// Owner is checked because the owner handlers are attached only in model_Started,
			// which may not have run yet.
			if (null != model.Owner)
			{
				model.Owner.SubscribedPlace -= new PlaceEventHandler(Owner_SubscribedPlace);
				model.Owner.UnsubscribedPlace -= new PlaceEventHandler(Owner_UnsubscribedPlace);
				model.Owner.InvitedPlace -= new PlaceEventHandler(Owner_InvitedPlace);
				model.Owner.UninvitedPlace -= new PlaceEventHandler(Owner_UninvitedPlace);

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
			this.Name = "PlacesSection";
		}
		#endregion

		public override TooltipView GetTooltipView()
		{
			return ttView;
		}

		/// <summary>
		/// Owner subscriptions wait for Started, because the handlers use model.Owner.
		/// </summary>
		private void model_Started(object sender, EventArgs e)
		{
			model.Owner.SubscribedPlace += new PlaceEventHandler(Owner_SubscribedPlace);
			model.Owner.UnsubscribedPlace += new PlaceEventHandler(Owner_UnsubscribedPlace);
			model.Owner.InvitedPlace += new PlaceEventHandler(Owner_InvitedPlace);
			model.Owner.UninvitedPlace += new PlaceEventHandler(Owner_UninvitedPlace);
		}

		/// <summary>
		/// There are three cases. A new place gets a new group. An invited place reuses its group
		/// and drops the invitation. An already joined place reuses its existing group. Every case
		/// ends in InitialiseItems, which only adds views for items not yet shown.
		/// </summary>
		private void Owner_SubscribedPlace(object sender, PlaceEventArgs e)
		{
			PlaceGroup placeGroup;
			if (!placesToGroups.Contains(e.Place))
			{
				if (!invitationPlacesToGroups.Contains(e.Place))
				{
					placeGroup = new PlaceGroup(model, this, e.Place);
					placesToGroups.Add(e.Place, placeGroup);
					AddGroup(placeGroup);
				}
				else
				{
					placeGroup = (PlaceGroup)invitationPlacesToGroups[e.Place];
					// The group moves to the joined map, so a later uninvite or new invitation
					// leaves it alone.
					invitationPlacesToGroups.Remove(e.Place);
					placesToGroups.Add(e.Place, placeGroup);
					placeGroup.RemoveInvitation();
				}
			}
			else
			{
				placeGroup = (PlaceGroup)placesToGroups[e.Place];
			}
			placeGroup.InitialiseItems();
		}

		private void Owner_UnsubscribedPlace(object sender, PlaceEventArgs e)
		{
			// The group is looked up in the joined map only, so a group that is still only invited
			// is left alone here.
			PlaceGroup placeGroup = (PlaceGroup)placesToGroups[e.Place];
			RemoveGroup(placeGroup);
			placesToGroups.Remove(e.Place);
		}

		private void Owner_InvitedPlace(object sender, PlaceEventArgs e)
		{
			PlaceGroup placeGroup = new PlaceGroup(model, this, e.Place);
			invitationPlacesToGroups.Add(e.Place, placeGroup);
			AddGroup(placeGroup);
			placeGroup.ShowInvitation();
		}

		private void Owner_UninvitedPlace(object sender, PlaceEventArgs e)
		{
			// The check skips places whose group has already moved to the joined map on subscribe.
			if (invitationPlacesToGroups.Contains(e.Place))
			{
				PlaceGroup placeGroup = (PlaceGroup)invitationPlacesToGroups[e.Place];
				RemoveGroup(placeGroup);
				invitationPlacesToGroups.Remove(e.Place);
			}
		}
	}
}
