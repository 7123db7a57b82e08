using System;
using SideItem;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using GroupLab.Networking;
using ColourGenerator;

namespace ChatItem
{
    /// <summary>
    /// A SideItem for an instant messaging chat.
    /// </summary>
    [ItemName("Chat")]
    public class Chat : IItem
    {
        /// <summary>
        /// Shared state for the whole workspace. Every read and write of this chat goes through
        /// paths under key.
        /// </summary>
        private SharedDictionary sd;
        private string key;
		private string currentUser;
        private Subscription msgSub; // the subscription that observes the messages vector
        private Subscription typingSub; // the subscription that observes the typing sub-dictionary
        private string typingPath; // path of the typing sub-dictionary
		/// <summary>
		/// Ticks every 500 ms. Type() resets typingTimeout to typeMax, so typing shows as "yes"
		/// until about 4 ticks (2 seconds) pass with no keystroke.
		/// </summary>
		private Timer typingTmr;	// keeps track of typing updates
		private bool meTyping;
		private int typingTimeout; // timeout to send the isTyping fact
		/// <summary>
		/// The number of typingTmr ticks with no keystroke before typing is set back to "no". With
		/// a 500 ms interval, 4 gives about 2 seconds.
		/// </summary>
		private const int typeMax = 4;
		/// <summary>
		/// The message count seen in the first full vector notification. It is set only there, so
		/// after that any vector count above it lets a per-index add through.
		/// </summary>
		private int numMessages = 0;

        private Separate separate;	// the separated version of this item
        private ArrayList transients;	// the transient versions of this item
        private Tile tile;	// the tile version of this item
        private ColourGenerator.ColourGenerator colour;

		/// <summary>
		/// Constructor for this chat item.
		/// </summary>
        public Chat()
        {
            transients = new ArrayList();
			// This is the Windows Forms timer, so Tick runs on the UI thread and can touch the
			// dictionary and controls with no marshalling.
			typingTmr = new Timer();
			typingTmr.Interval = 500;
			meTyping = false;
			typingTimeout = typeMax;
			typingTmr.Tick +=new System.EventHandler(typingTmr_Tick);
        }

		/// <summary>
		/// The colour scheme of this chat item.
		/// </summary>
		public ColourGenerator.ColourGenerator Colour
		{
			get
			{
				return colour;
			}
		}

        #region IItem Members

		/// <summary>
		/// Fired when this item changes on a tile or transient.
		/// </summary>
		public event ChangeEventHandler ItemChanged;

		/// <summary>
		/// The maximum height of this item on a tile.
		/// </summary>
		/// <returns>The maximum height of this item on a tile.</returns>
        public int MaxHeight()
        {
            return 100;
        }

		/// <summary>
		/// Fetches the item's tile.
		/// </summary>
		/// <param name="focus">The current focus level.</param>
		/// <returns>The item's tile.</returns>
        public Control GetTile(int focus)
        {
            // The tile only exists once StartItem has run. Calling this before then throws.
            tile.UserFocus = focus;
            return tile;
        }

		/// <summary>
		/// The minimum height of this item on a tile.
		/// </summary>
		/// <returns>The minimum height of this item on a tile.</returns>
        public int MinHeight()
        {
            return 32;
        }

		/// <summary>
		/// Initialises the chat item ready for display in Pulse.
		/// </summary>
		/// <param name="sd">The SharedDictionary containing the state of Pulse.</param>
		/// <param name="path">The path of this chat item's data in the SharedDictionary.</param>
		/// <param name="master">Whether this chat item instance is running in the Pulse master.</param>
		/// <param name="currentUserKey">The path to the current user's data.</param>
        public void StartItem(SharedDictionary sd, string path, bool master, string currentUserKey)
        {
            this.sd = sd;
            this.key = path;
			this.currentUser = currentUserKey;
			// make the tile now
			tile = new Tile(this);
			// owner of item is place of item
			Map m = this.sd[key] as Map;
			// The item's owner is written back as its place. The whole map is reassigned so the
			// change goes through the dictionary setter and is shared.
			m["owner"] = m["place"];
			this.sd[key] = m;

			// get colour of chat item
			Map col = this.sd[(this.sd[key] as Map)["place"] + "/colour"] as Map;
			// The place's colour map must hold int red, green and blue values. The casts throw if
			// any of them is missing or is not an int.
			colour = new ColourGenerator.ColourGenerator(Color.FromArgb((int)col["red"], (int)col["green"], (int)col["blue"]));
			
			// Clears the new-message mark on the tile as the item starts.
			tile.LookedAt();

            // subscribe to all messages
            msgSub = new Subscription();
            // The pattern and handler are set between BeginInit and EndInit so the subscription
            // starts with the full configuration.
            msgSub.BeginInit();
            msgSub.Dictionary = this.sd;
            msgSub.Pattern = key + "/messages";
            msgSub.Notified += new SubscriptionEventHandler(msgSub_Notified);
            msgSub.EndInit();

			// store the typing vector, 
			typingPath = key + "/typing";
			// and create sub to watch individual typing status in the vector
			typingSub = new Subscription();
			typingSub.BeginInit();
			// "/?" matches each direct child of the typing path, which is one entry per user, so a
			// change to any one user's flag raises typingSub_Notified.
			typingSub.Pattern = typingPath + "/?";
			typingSub.Dictionary = this.sd;
			typingSub.Notified += new SubscriptionEventHandler(typingSub_Notified);
			typingSub.EndInit();
		}

		/// <summary>
		/// Stops the chat item, releasing its subscriptions and closing its other displays.
		/// </summary>
		public void StopItem()
		{
			// A new delegate for the same method and target removes the existing handler, because
			// delegates compare equal by method and target.
			typingTmr.Tick -= new System.EventHandler(typingTmr_Tick);
			typingTmr.Dispose();
			msgSub.Notified -= new SubscriptionEventHandler(msgSub_Notified);
			typingSub.Notified -= new SubscriptionEventHandler(typingSub_Notified);
			// Marks this user as not typing, so others do not see a stale "yes" after the item
			// stops.
			IsTyping = false;
			if (separate != null)
			{
				separate.Close();
				separate = null;
			}
			if (transients != null)
			{
				// The list is emptied, not dropped, so a transient disposed after this, or one
				// GetTransientFocus makes, still finds it.
				transients.Clear();
			}
		}

		/// <summary>
		/// Allows an item to change its layout to fit the width it's been given.
		/// </summary>
		/// <param name="width">The width of this item.</param>
        public void SetWidth(int width)
        {
            tile.Width = width;
        }

        #endregion

        #region Updating

        /// <summary>
		/// Utility method to get the vector of messages for this chat item.
		/// </summary>
        public SharedDictionary.Vector Messages
        {
            get
            {
                // When the vector is absent, an empty vector that is not attached to the
                // dictionary is returned. Adding to it does not create the shared path.
                if (sd.Contains(key + "/messages"))
                {
                    SharedDictionary.Vector messages = sd[key + "/messages"] as SharedDictionary.Vector;
                    return messages;
                }
                else
                    return new SharedDictionary.Vector();
            }
        }

		/// <summary>
		/// Called whenever a new message is added to the chat item.
		/// </summary>
		/// <param name="sender">The object that generated this event.</param>
		/// <param name="e">Information about the event, including the message details.</param>
        private void msgSub_Notified(object sender, SubscriptionEventArgs e)
        {
			if (e.Reason == SubscriptionNotification.Add) // we do a full refresh on a transition
            {
				// An indexed Add is a single message appended to the vector. A non-indexed Add
				// delivers the whole vector.
				if (e.HasIndex) // new message added to end of the conversation
                {
						// update current chat
					int currentCount = (sd[key + "/messages"] as SharedDictionary.Vector).Count;
					// Messages are skipped unless the vector has grown past numMessages.
					if (currentCount > this.numMessages) // ie message count has increased
					{
						Map newMsg = e.Value as Map;
						tile.UpdateText(newMsg);
						// now update any transients
						foreach (Transient t in transients)
						{
							t.Update(newMsg);
						}
						// and the separated chat item
						if (separate != null)
							separate.UpdateText(newMsg);

						// say item has changed so pops up on screen style updating/flickering
						ChangeEventArgs sc = new ChangeEventArgs(10);
						OnChanged(sc);
					}
                }
                else // initial message vector
                {
                    SharedDictionary.Vector messages = e.Value as SharedDictionary.Vector;
					this.numMessages = messages.Count;
					tile.InitMessages();
					// An empty vector has no last message to show.
					if (numMessages == 0)
						return;
					Map m = messages[numMessages-1] as Map;
					// update transients with last message
					foreach (Transient t in transients)
					{
						t.Update(m);
					}
					// and the separated chat item
					if (separate != null)
						separate.UpdateText(m);
				}
            }
        }

		/// <summary>
		/// Utility method to find the current user's name.
		/// </summary>
		public string CurrentUserName
		{
			get
			{
				string username = null;
				// The user key's value is the display name. When the key is missing or the value
				// is not a string, the result is an empty string rather than null.
				if (sd != null && sd.Contains(this.currentUser))
				{
					username = this.sd[this.currentUser] as string;
				}
				if (username == null)
				{
					username = string.Empty;
				}
				return username;
			}
		}
		#endregion
		#region Opening other displays
        /// <summary>
        /// Called when the item is to be separated out of pulse.
        /// </summary>
        public void SeparateItem()
        {
            if (separate == null) // create chat window if not there
            {
                separate = new Separate(sd, this, key, currentUser);
                // Only one chat window exists at a time. Disposal clears the reference so the next
                // call builds a new window.
                separate.Disposed += separate_Disposed;
                separate.Show();
            }
            else // otherwise just gain focus
                separate.Focus();
        }

		/// <summary>
		/// Called when the mouse clicks on the place chat display.
		/// </summary>
		/// <param name="size">The desired size of the transient tile.</param>
		/// <returns>The items' transient tile.</returns>
        public Control GetTransientFocus(Size size)
        {
            tile.LookedAt();
            // Each call makes a new transient. It stays in transients until it is disposed, so it
            // keeps getting message updates.
            Transient t = new Transient(sd, this, key, currentUser);
            t.Disposed += t_Disposed;
            transients.Add(t);
            t.FocusSwitch();
            return t;
        }

		/// <summary>
		/// Remove the item's transient tile.
		/// </summary>
		/// <param name="sender">The object raising this event.</param>
		/// <param name="e">Information about the event.</param>
        private void t_Disposed(object sender, System.EventArgs e)
        {
            transients.Remove(sender);
        }

		/// <summary>
		/// Reset the dictionary in charge of item locations when the separate 
		/// has been closed.
		/// </summary>
		/// <param name="sender">The object raising this event.</param>
		/// <param name="e">Information about the event.</param>
		private void separate_Disposed(object sender, System.EventArgs e)
        {
            separate = null;
            Map closeData = new Map();
            closeData["itemId"] = this.key;
            closeData["itemType"] = "Chat";
            closeData["personid"] = this.currentUser;
            closeData["person"] = CurrentUserName;
            // remove entry in the location dictionary to say this chat is no longer in an 
            // external window
            this.sd["/close_item"] = closeData;
        }
        #endregion

		#region Typing
		/// <summary>
		/// Called whenever the typing vector is updated.
		/// </summary>
		/// <param name="sender">The object that raised this event.</param>
		/// <param name="e">Information about the update.</param>
		private void typingSub_Notified(object sender, SubscriptionEventArgs e)
		{
			// just raise correct event and let the tile handle the rest
			OnTypingChanged(new EventArgs());
		}

		/// <summary>
		/// A collection of the users who are currently typing.
		/// </summary>
		public ArrayList Typing
		{
			get
			{
				ArrayList typers = new ArrayList();
				// The check and the enumeration use the same "/?" pattern. This gives every
				// per-user typing entry under typingPath.
				if (this.sd != null && this.sd.Contains(typingPath + "/?"))
				{
					foreach (SharedDictionary.Entry entry in this.sd[typingPath + "/?"] as System.Collections.IEnumerable)
					{
						// The entries hold "yes" or "no", and only "yes" counts. The cast throws
						// if a value is not a string.
						if ((string)entry.Value == "yes")
						{
							// grab personkey
							string personkey = entry.Path;
							int lastSlash = personkey.LastIndexOf("/");
							// Keeps the last path segment. For example, ".../typing/Ann" gives
							// "Ann". This is the name IsTyping used as the key.
							personkey = personkey.Substring(lastSlash+1);
							typers.Add(personkey);
						}
					}
				}
				return typers;
			}
		}

		/// <summary>
		/// Handler for when the timeout ticks, so we can no longer say the 
		/// user is typing.
		/// </summary>
		/// <param name="sender">The object that raised this event.</param>
		/// <param name="e">Information about the event.</param>
		private void typingTmr_Tick(object sender, System.EventArgs e)
		{
			typingTimeout--;
			if (typingTimeout <= 0)
			{
				IsTyping = false;
				typingTmr.Stop();
			}
		}

		/// <summary>
		/// Reflects whether the current user is typing.
		/// </summary>
		public bool IsTyping
		{
			get
			{
				// Typing entries are keyed by display name, not by user key, so two users with the
				// same name share one flag.
				return (this.sd != null && this.sd.Contains(typingPath+"/"+CurrentUserName)&&((string)this.sd[typingPath+"/"+CurrentUserName]) == "yes");
			}
			set
			{
				if (value)
				{
					// Skips the write when the flag is already "yes", so repeated keystrokes do
					// not send repeated shared updates.
					if (!this.IsTyping)
					{
						sd[typingPath + "/" + CurrentUserName] = "yes";
					}
				}
				else
				{
					// The "no" is always written, even when the flag was already "no".
					sd[typingPath + "/" + CurrentUserName] = "no";
				}
			}
		}

		/// <summary>
		/// Called when, from attached controls, we intend to look like we 
		/// are typing.
		/// </summary>
		public void Type()
		{
			// Every keystroke resets the countdown, so the timer only expires after a pause in
			// typing.
			typingTimeout = typeMax;
			if (!this.IsTyping)
			{
				// it's new, so:
				// set typing to "yes" for current user
				this.IsTyping = true;
				// start timer to make sure user is really typing
				typingTmr.Start();
			}
		}

		/// <summary>
		/// Event fired when the typing vector has any updates.
		/// </summary>
		public event EventHandler TypingChanged;

		/// <summary>
		/// Method to fire the typing changed event.
		/// </summary>
		/// <param name="e">Information about the event.</param>
		protected void OnTypingChanged(EventArgs e)
		{
			// Reads the delegate once per check. There is no lock, so handlers run on the thread
			// that raised the notification.
			if (TypingChanged != null)
			{
				TypingChanged(this,e);
			}
		}
		#endregion
		#region Changed
		/// <summary>
		/// Fires the item changed event.
		/// </summary>
		/// <param name="e">Information about the event.</param>
		private void OnChanged(ChangeEventArgs e)
		{
			if (this.ItemChanged != null)
			{
				ItemChanged(this, e);
			}
		}
		#endregion


		/// <summary>
		/// Called when the current user has viewed the item. Removes the new notification.
		/// </summary>
		public void LookedAt()
		{
			this.tile.LookedAt();
		}
    }
}
