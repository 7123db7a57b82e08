/*
 * Hosts a chat panel: a read-only history box above an input box with a Send button. The
 * constructor colours the controls from chat.Colour and replays the last ten messages stored under
 * key + "/messages" in the shared dictionary through Update, which appends each one as a bold
 * sender and regular text. Sending, by the button or by Enter, builds a message map with sender
 * and initials and writes it back into the shared dictionary. Clicked links in the history open
 * with their default handler only when they parse as web or mail addresses.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;

using System.Windows.Forms;

using GroupLab;

using GroupLab.Networking;

namespace ChatItem
{
	public class Transient : System.Windows.Forms.UserControl
	{
		private const int NUM_MSGS_DISPLAYED = 10;

		private System.Windows.Forms.RichTextBox messagesBox;
		private System.Windows.Forms.RichTextBox sendMsgBox;
		private System.Windows.Forms.Panel sendPanel;
		private System.Windows.Forms.Button sendBtn;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		SharedDictionary sd;
		string key;
		string currentUserKey;
		Chat chat;
		// One bold and one regular font serve every message, and are disposed with the view.
		Font senderFont = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
		Font messageFont = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0)));

		public Transient(SharedDictionary sd, Chat chat, string key, string currentUserKey)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.sd = sd;
			this.key = key;
			this.currentUserKey = currentUserKey;
			this.chat = chat;

			this.messagesBox.BackColor = this.chat.Colour.BaseColour;
			this.sendBtn.ForeColor = this.chat.Colour.BaseColour;
			this.sendBtn.BackColor = this.chat.Colour.DarkColour;

			if(this.sd.Contains(this.key + "/messages"))
			{
				SharedDictionary.Vector vecMsgs = this.sd[this.key + "/messages"] as SharedDictionary.Vector;
				int vCount = vecMsgs.Count;

				// Starts ten from the end when there are more, so with 25 stored messages it shows
				// indexes 15 to 24; with fewer it shows all of them.
				int startMsg;
				if(vCount < NUM_MSGS_DISPLAYED)
					startMsg = 0;
				else
					startMsg = vCount - NUM_MSGS_DISPLAYED;

				for(int i = startMsg; i < vCount; i++)
				{
					Map thisMsg = vecMsgs[i] as Map;
					Update(thisMsg);
				}
			}
			
			this.Paint += new PaintEventHandler(Transient_Paint);
		}

		public void FocusSwitch()
		{
			// Focusing the history first and the input last leaves keyboard focus in the input
			// box.
			messagesBox.Focus();
			sendMsgBox.Focus();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				senderFont.Dispose();
				messageFont.Dispose();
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
			this.messagesBox = new System.Windows.Forms.RichTextBox();
			this.sendMsgBox = new System.Windows.Forms.RichTextBox();
			this.sendPanel = new System.Windows.Forms.Panel();
			this.sendBtn = new System.Windows.Forms.Button();
			this.sendPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// messagesBox
			// 
			this.messagesBox.BackColor = System.Drawing.Color.PowderBlue;
			this.messagesBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messagesBox.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.messagesBox.Location = new System.Drawing.Point(0, 0);
			this.messagesBox.Name = "messagesBox";
			this.messagesBox.ReadOnly = true;
			this.messagesBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.messagesBox.Size = new System.Drawing.Size(150, 110);
			this.messagesBox.TabIndex = 1;
			this.messagesBox.TabStop = false;
			this.messagesBox.Text = "";
			this.messagesBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.messagesBox_LinkClicked);
			// 
			// sendMsgBox
			// 
			this.sendMsgBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sendMsgBox.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.sendMsgBox.Location = new System.Drawing.Point(0, 0);
			this.sendMsgBox.Name = "sendMsgBox";
			this.sendMsgBox.Size = new System.Drawing.Size(102, 40);
			this.sendMsgBox.TabIndex = 0;
			this.sendMsgBox.Text = "";
			this.sendMsgBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.sendMsgBox_KeyUp);
			// 
			// sendPanel
			// 
			this.sendPanel.Controls.Add(this.sendMsgBox);
			this.sendPanel.Controls.Add(this.sendBtn);
			this.sendPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.sendPanel.Location = new System.Drawing.Point(0, 110);
			this.sendPanel.Name = "sendPanel";
			this.sendPanel.Size = new System.Drawing.Size(150, 40);
			this.sendPanel.TabIndex = 2;
			// 
			// sendBtn
			// 
			this.sendBtn.BackColor = System.Drawing.Color.MediumBlue;
			this.sendBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.sendBtn.Dock = System.Windows.Forms.DockStyle.Right;
			this.sendBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.sendBtn.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.sendBtn.ForeColor = System.Drawing.Color.PowderBlue;
			this.sendBtn.Location = new System.Drawing.Point(102, 0);
			this.sendBtn.Name = "sendBtn";
			this.sendBtn.Size = new System.Drawing.Size(48, 40);
			this.sendBtn.TabIndex = 2;
			this.sendBtn.Text = "Send";
			this.sendBtn.Click += new System.EventHandler(this.sendBtn_Click);
			// 
			// Transient
			// 
			this.BackColor = System.Drawing.Color.PowderBlue;
			this.Controls.Add(this.messagesBox);
			this.Controls.Add(this.sendPanel);
			this.Name = "Transient";
			this.sendPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		public void Update(Map message)
		{
			// Adds a line break only between messages, so the first one has none.
			if(this.messagesBox.Text.Length > 0)
				this.messagesBox.AppendText("\n");

			// Setting SelectionFont before each append formats the appended text, making the
			// sender bold and the message regular.
			this.messagesBox.SelectionFont = senderFont;
			this.messagesBox.AppendText(message["sender"] + " : ");
			this.messagesBox.SelectionFont = messageFont;
			this.messagesBox.AppendText(message["message"] as string);

			FocusSwitch();
		}

		private void sendBtn_Click(object sender, System.EventArgs e)
		{
			sendMessage();
		}

		private void sendMessage()
		{
			// Whitespace-only input is ignored and left in the box.
			if(this.sendMsgBox.Text.Trim() != "")
			{
				Map msg = new Map();
				msg["message"] = this.sendMsgBox.Text.Trim();
				msg["sender"] = sd[currentUserKey];

				// Initials default to the first two characters of the sender name, or all of it
				// when shorter, and are replaced by the user's stored initials when an info map
				// exists.
				int max = ((string)msg["sender"]).Length;
				if(max > 2)
					max = 2;
				msg["initials"] = ((string)msg["sender"]).Substring(0,max);

				if(this.sd.Contains(currentUserKey + "/info"))
				{
					Map thisUser = this.sd[currentUserKey + "/info"] as Map;
					msg["initials"] = thisUser["initials"];
				}

				// The message is only written to the shared dictionary here; messagesBox shows it
				// only if Update is later called with it.
				this.sd[key + "/messages#-0"] = msg;

				this.sendMsgBox.Clear();
				chat.LookedAt();
			}
		}

		private void sendMsgBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Plain Enter sends; Shift+Enter and every other key count as typing and go to
			// chat.Type.
			if(e.KeyCode == Keys.Enter && !e.Shift)
			{
				sendMessage();
			}
			else
			{
				chat.Type();
			}
		}

		private void messagesBox_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
		{
			string address = e.LinkText;

			try 
			{
				Uri webAddress;
				if(!TryGetWebAddress(address, out webAddress))
					throw new InvalidOperationException("The link \"" + address + "\" is not a web address.");

				// Open the link with its default handler.
				ProcessStartInfo sInfo = new ProcessStartInfo(webAddress.AbsoluteUri);
				sInfo.UseShellExecute = true;
				sInfo.Verb = "open";
				sInfo.WindowStyle = ProcessWindowStyle.Normal;
				Process.Start(sInfo);
			}
			catch(Exception ex) 
			{
				// Couldn't open the link. Show a message box with an error.
				string warning = "There was a problem loading your web page:\n" + ex.Message;
				MessageBox.Show(warning, "Error loading web page", MessageBoxButtons.OK);
			}
		}

		private static bool TryGetWebAddress(string text, out Uri uri)
		{
			uri = null;
			if(text == null)
				return false;
			text = text.Trim();
			if(!Uri.TryCreate(text, UriKind.Absolute, out uri) && !Uri.TryCreate("http://" + text, UriKind.Absolute, out uri))
				return false;
			return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps
				|| uri.Scheme == Uri.UriSchemeFtp || uri.Scheme == Uri.UriSchemeMailto;
		}

		private void Transient_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Each repaint puts focus on the control and then on the input box.
			base.Focus();
			FocusSwitch();
		}
	}
}
