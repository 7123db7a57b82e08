/*
 * Shows a compact chat tile whose label fits as many recent messages as its height allows, with
 * the newest at the bottom. Messages arrive through InitMessages, which replays the last 15 of
 * chat.Messages, or through UpdateText, which pushes each one to the front of the messages list.
 * Each label repaint rebuilds the text in Tile_Paint from that list, and UserFocus drives the
 * tile's height. Messages from other senders switch the label to the chat's new-message colour
 * until LookedAt restores the base colour.
 */
using System;
using System.Collections;

using System.Drawing;
using System.Drawing.Drawing2D;

using System.ComponentModel;
using System.Windows.Forms;

using GroupLab;
using GroupLab.Networking;
using SideItem;

namespace ChatItem
{
	public class Tile :  System.Windows.Forms.UserControl
	{
		private const string EMPTY_MSG = "<no msg>";

		private System.Windows.Forms.Label messageLbl;
		private Chat chat;
		/// <summary>
		/// Tile height in pixels, applied through RefreshView; it starts at 100.
		/// </summary>
		private int focus;

		/// <summary>
		/// Maps kept newest first: index 0 is the latest message, because UpdateText inserts at the
		/// front.
		/// </summary>
		ArrayList messages;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Tile(Chat chat)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.chat = chat;
			this.focus = 100;
			this.messageLbl.Text = EMPTY_MSG;
			
			messages = new ArrayList();

			this.messageLbl.Paint += new PaintEventHandler(Tile_Paint);
			this.messageLbl.Resize += new EventHandler(messageLbl_Resize);

			RefreshView();
		}

		public void InitMessages()
		{
			SharedDictionary.Vector vecMsgs = chat.Messages;

			// Replays at most the last 15 messages in order, so with 20 stored it starts at index
			// 5 and the newest ends up at messages[0].
			int startMsg = 0;
			if(vecMsgs.Count > 15)
				startMsg = vecMsgs.Count - 15;

			for(int i = startMsg; i < vecMsgs.Count; i++)
			{
				Map thisMsg = vecMsgs[i] as Map;
				UpdateText(thisMsg);
			}
		}

		public int UserFocus
		{
			get
			{
				return focus;
			}

			set
			{
				focus = value;
				RefreshView();
			}
		}

		private void RefreshView()
		{
			this.Height = UserFocus;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.messageLbl = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// messageLbl
			// 
			this.messageLbl.AllowDrop = true;
			this.messageLbl.BackColor = System.Drawing.Color.PowderBlue;
			this.messageLbl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messageLbl.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.messageLbl.Location = new System.Drawing.Point(0, 0);
			this.messageLbl.Name = "messageLbl";
			this.messageLbl.Size = new System.Drawing.Size(150, 150);
			this.messageLbl.TabIndex = 1;
			this.messageLbl.Text = "<no message yet>";
			// 
			// Tile
			// 
			this.BackColor = Color.FromArgb(0xCC, 0x99, 0x66);
			this.Controls.Add(this.messageLbl);
			this.Name = "Tile";
			this.ResumeLayout(false);

		}
		#endregion

		public void UpdateText(Map msg)
		{
			// add message to list of messages
			messages.Insert(0, msg);

			// display the message in the tile
			this.messageLbl.TextAlign = ContentAlignment.MiddleCenter;
			this.messageLbl.TextAlign = ContentAlignment.TopLeft;

			// if sender was not you...
			if(msg["sender"] as string != chat.CurrentUserName)
				ShowChange();
		}

		public void ShowChange()
		{
			this.messageLbl.BackColor = chat.Colour.NewColour;
		}

		public void LookedAt()
		{
			this.messageLbl.BackColor = chat.Colour.BaseColour;
		}

		private void Tile_Paint(object sender, System.Windows.Forms.PaintEventArgs e) 
		{
			bool overflowed = false;

			if(messages.Count>0){
			    Map recentMessage = messages[0] as Map;
			    // The prefix is the first two characters of the sender, or the whole name when it
			    // is shorter, unless the message carries initials, which take precedence.
			    int max = (recentMessage["sender"] as string).Length;
			    if(max > 2)
				    max = 2;
			    string stringSender = (recentMessage["sender"] as string).Substring(0,max);//2 letters of the sender
			    if(recentMessage.Contains("initials"))
			    {
				    stringSender = recentMessage["initials"] as string;
			    }
			    string displayText = string.Format("{0}: {1}", stringSender, recentMessage["message"] as string);

			    string adjusted = displayText.Trim();
			    // Walks to older messages, prepending each above the text so far, and keeps the
			    // result only while its measured height stays below the label's height; the first
			    // message that would overflow ends the loop.
			    for(int i = 1; i < messages.Count; i++)
			    {
				    Map m = messages[i] as Map;
				    if(!overflowed)
				    {
					    if(adjusted != "")
						    adjusted = adjusted.Insert(0, "\n");
					    
					    max = (m["sender"] as string).Length;
					    if(max > 2)
						    max = 2;
					    stringSender = (m["sender"] as string).Substring(0,max);//2 letters of the sender
					    if(m.Contains("initials"))
					    {
						    stringSender = m["initials"] as string;
					    }
   
					    adjusted = adjusted.Insert(0,  string.Format("{0}: {1}", stringSender, m["message"] as string));

					    // Measuring within the label width wraps lines the way the label does.
					    SizeF textSize = e.Graphics.MeasureString(adjusted, this.messageLbl.Font, new SizeF(this.messageLbl.Size.Width, (this.messageLbl.Height + 15)));
					    if(textSize.Height < this.messageLbl.Height)
						    displayText = adjusted.Trim();
					    else
					    {
						    // we've now got so much text that it takes up more space
						    // than is available in the label
						    // stop building the text string, use what we've got
						    overflowed = true;
						    break;
					    }
				    }
			    }
    
			    this.messageLbl.Text = displayText;
		    }
		}

		private void messageLbl_Resize(object sender, System.EventArgs e) 
		{
			// Same alignment toggle as in UpdateText, forcing a repaint so the fitted text is
			// recomputed for the new size.
			this.messageLbl.TextAlign = ContentAlignment.MiddleCenter;
			this.messageLbl.TextAlign = ContentAlignment.TopLeft;
   
		}	

	}
}
