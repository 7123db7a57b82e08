using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using GroupLab.Networking;

namespace ChatItem
{
	/// <summary>
	/// GUI for a separated chat item.
	/// </summary>
	public class Separate : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Panel sendPanel;
        private System.Windows.Forms.RichTextBox sendMsgBox;
        private System.Windows.Forms.Button sendBtn;
        private System.Windows.Forms.Panel sendBtnPanel;
        private System.Windows.Forms.RichTextBox messagesBox;
        private System.Windows.Forms.TreeView peopleList;
        private TreeNode peopleNode, onlineNode, offlineNode;

        SharedDictionary sd;
        Subscription memberSub;
        ArrayList onlineSubs;
        string key;
		private string currentUserKey;
		private Panel infoPanel;
		private Label typingLbl;
        Hashtable personKeyToNode;
		private Chat chat;

		private System.ComponentModel.Container components = null;
		#region Form
        /// <summary>
		/// Basic constructor for the chat display.
        /// Performs initialisation of GUI and variables.
		/// </summary>
        public Separate(SharedDictionary sd, Chat chat, string key, string currentUserKey)
        {
            InitializeComponent();

            this.sd = sd;
            this.key = key;
			this.currentUserKey = currentUserKey;
			this.chat = chat;
			// colour updates
			this.messagesBox.BackColor = chat.Colour.BaseColour;
			this.peopleList.BackColor = chat.Colour.BaseColour;
			this.sendBtn.ForeColor = chat.Colour.BaseColour;
			this.sendBtn.BackColor = chat.Colour.DarkColour;
			this.sendBtnPanel.BackColor = chat.Colour.BaseColour;
			this.typingLbl.BackColor = chat.Colour.BaseColour;

			if (this.sd.Contains(this.key + "/messages"))
			{
                SharedDictionary.Vector messages = this.sd[this.key + "/messages"] as SharedDictionary.Vector;
				int count = messages.Count;
				// Replays the existing history in vector order, so the window opens showing the
				// whole conversation.
				for (int i = 0; i < count; i++)
				{
                    Map msg = messages[i] as Map;
					UpdateText(msg);
				}
			}

            peopleNode = new TreeNode("People");
            peopleList.Nodes.Add(peopleNode);
            onlineNode = new TreeNode("Online");
            peopleNode.Nodes.Add(onlineNode);
            offlineNode = new TreeNode("Offline");
            peopleNode.Nodes.Add(offlineNode);
            personKeyToNode = new Hashtable();

            // The item map's "place" value is the place key. The value at that key is the place's
            // display name, which is used as the window title.
            string placekey = (this.sd[this.key] as Map)["place"] as string;
			this.Text = this.sd[placekey] as string;

			// pass over members
            memberSub = new Subscription();
            memberSub.BeginInit();
            memberSub.Dictionary = this.sd;
            memberSub.Pattern = placekey + "/member/?";
            memberSub.Notified += new SubscriptionEventHandler(memberSub_Notified);
            memberSub.EndInit();

            onlineSubs = new ArrayList();

            // The member entries are enumerated at this point. Each value is a person key that has
            // its own "/online" flag and name entry.
            foreach (SharedDictionary.Entry entry in this.sd[placekey + "/member/?"] as System.Collections.IEnumerable)
            {
                Subscription newSub = new Subscription();
                newSub.BeginInit();
                newSub.Dictionary = this.sd;
                // One subscription per member watches that person's "/online" flag. Dispose
                // detaches all of them.
                newSub.Pattern = (entry.Value as string) + "/online";
                newSub.Notified += new SubscriptionEventHandler(onlineSub_Notified);
                newSub.EndInit();
                onlineSubs.Add(newSub);

                // Each node is recorded in personKeyToNode, so later online or leave
                // notifications can find it.
                TreeNode newPerson = new TreeNode(this.sd[entry.Value as string] as string);
                personKeyToNode[entry.Value as string] = newPerson;
                // A member counts as online when the "/online" path exists, whatever its value is.
                if (this.sd.Contains((entry.Value as string) + "/online"))
                {
                    onlineNode.Nodes.Add(newPerson);
                }
                else
                {
                    offlineNode.Nodes.Add(newPerson);
                }
            }

            peopleNode.ExpandAll();
			
			// typing updates
			UpdateTypingLbl();
			// subscribe to typing vector updates
			chat.TypingChanged +=new EventHandler(chat_TypingChanged);
        }


		/// <summary>
		/// Releases the resources held by the separated form.
		/// </summary>
		/// <param name="disposing">Whether or not we're disposing.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

            // Detaches from the shared subscriptions and the chat event. Without this, they would
            // keep calling into a disposed form.
            memberSub.Notified -= new SubscriptionEventHandler(memberSub_Notified);
			chat.TypingChanged -= new EventHandler(chat_TypingChanged);

            foreach (Subscription sub in onlineSubs)
            {
                sub.Notified -= new SubscriptionEventHandler(onlineSub_Notified);
            }

			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.sendPanel = new System.Windows.Forms.Panel();
            this.sendMsgBox = new System.Windows.Forms.RichTextBox();
            this.sendBtnPanel = new System.Windows.Forms.Panel();
            this.sendBtn = new System.Windows.Forms.Button();
            this.peopleList = new System.Windows.Forms.TreeView();
            this.messagesBox = new System.Windows.Forms.RichTextBox();
			this.infoPanel = new System.Windows.Forms.Panel();
			this.typingLbl = new System.Windows.Forms.Label();
			this.sendPanel.SuspendLayout();
			this.sendBtnPanel.SuspendLayout();
			this.infoPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// sendPanel
			// 
			this.sendPanel.BackColor = System.Drawing.Color.White;
			this.sendPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.sendPanel.Controls.Add(this.sendMsgBox);
			this.sendPanel.Controls.Add(this.sendBtnPanel);
			this.sendPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.sendPanel.Location = new System.Drawing.Point(0, 485);
			this.sendPanel.Name = "sendPanel";
			this.sendPanel.Size = new System.Drawing.Size(492, 88);
			this.sendPanel.TabIndex = 0;
			// 
			// sendMsgBox
			// 
			this.sendMsgBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sendMsgBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.sendMsgBox.Location = new System.Drawing.Point(0, 0);
			this.sendMsgBox.Name = "sendMsgBox";
			this.sendMsgBox.Size = new System.Drawing.Size(340, 84);
			this.sendMsgBox.TabIndex = 0;
			this.sendMsgBox.Text = "";
			this.sendMsgBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.sendMsgBox_KeyUp);
			// 
			// sendBtnPanel
			// 
			this.sendBtnPanel.BackColor = System.Drawing.Color.PowderBlue;
			this.sendBtnPanel.Controls.Add(this.sendBtn);
			this.sendBtnPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.sendBtnPanel.Location = new System.Drawing.Point(340, 0);
			this.sendBtnPanel.Name = "sendBtnPanel";
			this.sendBtnPanel.Size = new System.Drawing.Size(148, 84);
			this.sendBtnPanel.TabIndex = 2;
			// 
			// sendBtn
			// 
			this.sendBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.sendBtn.BackColor = System.Drawing.Color.MediumBlue;
			this.sendBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.sendBtn.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.sendBtn.ForeColor = System.Drawing.Color.PowderBlue;
			this.sendBtn.Location = new System.Drawing.Point(32, 12);
			this.sendBtn.Name = "sendBtn";
			this.sendBtn.Size = new System.Drawing.Size(88, 56);
			this.sendBtn.TabIndex = 1;
			this.sendBtn.Text = "Send";
			this.sendBtn.Click += new System.EventHandler(this.sendBtn_Click);
			// 
			// peopleList
			// 
			this.peopleList.BackColor = System.Drawing.Color.PowderBlue;
			this.peopleList.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.peopleList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.peopleList.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.peopleList.ImageIndex = -1;
			this.peopleList.Indent = 5;
			this.peopleList.Location = new System.Drawing.Point(0, 0);
			this.peopleList.Name = "peopleList";
			this.peopleList.Scrollable = false;
			this.peopleList.SelectedImageIndex = -1;
			this.peopleList.Size = new System.Drawing.Size(148, 437);
			this.peopleList.TabIndex = 1;

			// 
			// messagesBox
			// 
			this.messagesBox.BackColor = System.Drawing.Color.PowderBlue;
			this.messagesBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messagesBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.messagesBox.Location = new System.Drawing.Point(0, 0);
			this.messagesBox.Name = "messagesBox";
			this.messagesBox.ReadOnly = true;
			this.messagesBox.Size = new System.Drawing.Size(344, 485);
			this.messagesBox.TabIndex = 2;
			this.messagesBox.Text = "";
			this.messagesBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.messagesBox_LinkClicked);
			// 
			// infoPanel
			// 
			this.infoPanel.Controls.Add(this.peopleList);
			this.infoPanel.Controls.Add(this.typingLbl);
			this.infoPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.infoPanel.Location = new System.Drawing.Point(344, 0);
			this.infoPanel.Name = "infoPanel";
			this.infoPanel.Size = new System.Drawing.Size(148, 485);
			this.infoPanel.TabIndex = 3;
			// 
			// typingLbl
			// 
			this.typingLbl.BackColor = System.Drawing.Color.PowderBlue;
			this.typingLbl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.typingLbl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.typingLbl.Location = new System.Drawing.Point(0, 437);
			this.typingLbl.Name = "typingLbl";
			this.typingLbl.Size = new System.Drawing.Size(148, 48);
			this.typingLbl.TabIndex = 2;
			this.typingLbl.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// Separate
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(492, 573);
			this.Controls.Add(this.messagesBox);
			this.Controls.Add(this.infoPanel);
			this.Controls.Add(this.sendPanel);
			this.Name = "Separate";
			this.Text = "Place Chat";
			this.Activated += new System.EventHandler(this.Separate_Activated);
			this.sendPanel.ResumeLayout(false);
			this.sendBtnPanel.ResumeLayout(false);
			this.infoPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Updates the chat display with a new message.
		/// </summary>
		/// <param name="message">The message to be added to the display.</param>
        public void UpdateText(Map message)
        {
            // Adds a newline only between messages, so the box never begins with a blank line.
            if (messagesBox.Text.Length > 0)
                messagesBox.AppendText("\n");
        			
            messagesBox.SelectionColor = System.Drawing.Color.DarkGray;
            messagesBox.SelectionIndent = 0;
			
            // The sender line is grey and not indented. The message body follows in black with an
            // 8-pixel indent. The selection style must be set before each append.
            messagesBox.AppendText(message["sender"] + ":\n");
			
            messagesBox.SelectionIndent = 8;
            messagesBox.SelectionColor = System.Drawing.Color.Black;
            messagesBox.AppendText(message["message"] as string);
			
            // Focusing the history and then the entry box leaves the caret in the entry box.
            messagesBox.Focus();
            sendMsgBox.Focus();
        }
        #region Sending
		/// <summary>
		/// Helper method to send a message after the send button is clicked, 
		/// or the enter key is pressed.
		/// </summary>
        private void sendMessage()
        {
            // Whitespace-only input sends nothing. The message text is trimmed before it is sent.
            if (sendMsgBox.Text.Trim() != "")
            {
                Map newMsg = new Map();
                newMsg["message"] = sendMsgBox.Text.Trim();
                newMsg["sender"] = sd[this.currentUserKey];
				// The fallback initials are the first two characters of the name, or fewer if the
				// name is shorter. For example, "Bo" gives "Bo" and "A" gives "A".
				int initLen = ((string)newMsg["sender"]).Length;
				if (initLen > 2)
					initLen = 2;
				newMsg["initials"] = ((string)newMsg["sender"]).Substring(0,initLen);
				// if there are user initials use those instead
				if (this.sd.Contains(currentUserKey+"/info"))
				{
					Map info = this.sd[currentUserKey+"/info"] as Map;
					// When an info map exists, its initials replace the fallback, even if the map
					// has no initials value.
					newMsg["initials"] = info["initials"];
				}
                // Writing to "#-0" appends to the end of the messages vector. Each client's
                // subscription sees this as an indexed Add.
                sd[key + "/messages#-0"] = newMsg;

                sendMsgBox.Clear();
				this.chat.LookedAt();
            }
        }

		/// <summary>
		/// Event handler for when the send button is clicked.
		/// </summary>
		/// <param name="sender">The object raising this event.</param>
		/// <param name="e">Information about the event.</param>
        private void sendBtn_Click(object sender, System.EventArgs e)
        {
            sendMessage();
        }

		/// <summary>
		/// Event handler to handle when a key comes back up in the new message textbox.
		/// </summary>
		/// <param name="sender">The object raising this event.</param>
		/// <param name="e">Information about this event.</param>
		private void sendMsgBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// trying to send
			if ((e.KeyCode == Keys.Enter) && (e.Shift == false))
			{
				sendMessage();
				this.chat.LookedAt();
			}
			else
			// trying to generate typing information
			{
				// Any other key up, including arrows and modifier keys, counts as typing.
				this.chat.Type();
			}
		}
        #endregion
        #region Updating
		/// <summary>
		/// Event handler for the member subscription.
		/// </summary>
		/// <param name="sender">The object raising this event.</param>
		/// <param name="e">Information about the event.</param>
        private void memberSub_Notified(object sender, SubscriptionEventArgs e)
        {
            // remove people who have left
            if (SubscriptionNotification.Remove == e.Reason && e.HasPreviousValue)
            {
                string prevPerson = e.PreviousValue as string;
                TreeNode leavingPerson = personKeyToNode[prevPerson] as TreeNode;

                if (onlineNode.Nodes.Contains(leavingPerson))
                    onlineNode.Nodes.Remove(leavingPerson);
                if (offlineNode.Nodes.Contains(leavingPerson))
                    offlineNode.Nodes.Remove(leavingPerson);

                personKeyToNode.Remove(prevPerson);
            }
            // add new people as they appear
            else if (e.Reason == SubscriptionNotification.Add)
            {
                string newPerson = e.Value as string;
                // Members already listed, such as those the constructor found, are skipped.
                TreeNode node = personKeyToNode[newPerson] as TreeNode;
                if (node == null)
                {
                    node = new TreeNode(this.sd[newPerson] as string);
                    Subscription newSub = new Subscription();
                    newSub.BeginInit();
                    newSub.Dictionary = this.sd;
                    newSub.Pattern = newPerson + "/online";
                    newSub.Notified += new SubscriptionEventHandler(onlineSub_Notified);
                    newSub.EndInit();
                    onlineSubs.Add(newSub);

                    if (this.sd.Contains(newPerson + "/online"))
                        onlineNode.Nodes.Add(node);
                    else
                        offlineNode.Nodes.Add(node);

                    personKeyToNode.Add(newPerson, node);
                }
            }
        }

		/// <summary>
		/// Event handler for the online subscription.
		/// </summary>
		/// <param name="sender">The object raising this event.</param>
		/// <param name="e">Information about the event.</param>
        private void onlineSub_Notified(object sender, SubscriptionEventArgs e)
        {
            // Removes the trailing "/online", which is 7 characters. For example, "p/online" gives
            // "p", the person key used in the table.
            string identifier = e.Path.Substring(0, e.Path.Length - 7);
            if (personKeyToNode.Contains(identifier))
            {
                TreeNode node = personKeyToNode[identifier] as TreeNode;
                if (e.Reason == SubscriptionNotification.Add)
                {
                    // The node is removed from the other list before it is added, so a person
                    // never appears both online and offline.
                    if (offlineNode.Nodes.Contains(node))
                    {
                        offlineNode.Nodes.Remove(node);
                    }
                    if (!onlineNode.Nodes.Contains(node))
                    {
                        onlineNode.Nodes.Add(node);
                    }
                }
                else if (e.Reason == SubscriptionNotification.Remove)
                {
                    if (onlineNode.Nodes.Contains(node))
                    {
                        onlineNode.Nodes.Remove(node);
                    }
                    if (!offlineNode.Nodes.Contains(node))
                    {
                        offlineNode.Nodes.Add(node);
                    }
                }
            }
        }
        #endregion
        #region Controls
		/// <summary>
		/// Event handler for when someone clicks on a link in the 
		/// chat display, so we can open a browser for it.
		/// </summary>
		/// <param name="sender">The object raising this event.</param>
		/// <param name="e">Information about the event.</param>
        private void messagesBox_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
        {
            string linkText = e.LinkText;

            // only open web and mail links, never local files or programs
            Uri linkUri;
            // Only http, https, ftp and mailto links go to the shell. Any other link, or one that
            // is not absolute, is ignored.
            if (!Uri.TryCreate(linkText, UriKind.Absolute, out linkUri) ||
                (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps &&
                 linkUri.Scheme != Uri.UriSchemeFtp && linkUri.Scheme != Uri.UriSchemeMailto))
                return;

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(linkText);
                startInfo.UseShellExecute = true;
                startInfo.Verb = "open";
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                string error = "There was a problem loading your web page:\n" + ex.Message;
                // A failed launch is shown to the user rather than thrown out of the event
                // handler.
                System.Windows.Forms.MessageBox.Show(error, "Error loading web page", MessageBoxButtons.OK);
            }
        }
		/// <summary>
		/// Focusses on the text entry as well as the main text display area.
		/// </summary>
		/// <param name="sender">The object raising this event.</param>
		/// <param name="e">Information about the event.</param>
		private void Separate_Activated(object sender, System.EventArgs e)
		{
			this.messagesBox.Focus();
			this.sendMsgBox.Focus();
		}

		/// <summary>
		/// Event handler that catches whenever someone else in pulse
		/// starts or stops typing.
		/// </summary>
		/// <param name="sender">Object raising this event.</param>
		/// <param name="e">Information about this event.</param>
		private void chat_TypingChanged(object sender, System.EventArgs e)
		{
			UpdateTypingLbl();
		}

		/// <summary>
		/// A helper method to display who is typing below the 
		/// online users tree.
		/// </summary>
		private void UpdateTypingLbl()
		{
			ArrayList typers = this.chat.Typing;
			string typeMsg = "";
			// Builds the label text by count. With none, it is empty. With one, it reads "A is
			// typing." With three, it reads "A, B, and C are typing."
			if (typers.Count == 1)
			{
				typeMsg = (typers[0] as string) + " is typing.";
			}
			else if (typers.Count > 0)
			{
				for (int i = 0; i < (typers.Count-1); i++)
				{
					typeMsg += (typers[i] as string) + ", ";
				}
				typeMsg += "and " + (typers[typers.Count-1] as string) + " are typing.";
			}
			this.typingLbl.Text = typeMsg;
		}
		#endregion
	}
}
