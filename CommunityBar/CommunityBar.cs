/*
 * Main window of the bar. The constructor builds the model in InitializeComponent, creates the
 * places section and, in contacts mode, the contacts section, adds a connect button and starts a
 * timer that forces a garbage collection every 30 seconds. On load the user is prompted to log in,
 * and Connect then starts the model. The model's Started event hides the button and adds the
 * sections. Stopped removes them, builds fresh ones for the next start and shows the button again,
 * and closing the window stops the model.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using BarInterface;
using CbModel;
namespace CommunityBar
{
	public class CommunityBar : MainBar
	{
		CbModel.MainModel mainModel;
		private System.ComponentModel.IContainer components;
		PlacesSection places;
		ContactsSection contacts;
		Button disconnectedButton;
        private Timer gcTmr;

		public CommunityBar() : base()
		{
			// Must run first: it creates mainModel, which the section constructors below take and
			// whose ContactsMode is read here.
			InitializeComponent();
			places = new PlacesSection(mainModel);
			if(mainModel.ContactsMode)
			{
				contacts = new ContactsSection(mainModel);
			}
			this.disconnectedButton = new Button();
			this.disconnectedButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.disconnectedButton.Text = "Disconnected. Connect?";
			this.disconnectedButton.Click += new EventHandler(this.DisconnectedButton_Click);
			this.Controls.Add(this.disconnectedButton);
            this.gcTmr = new Timer();
            this.gcTmr.Interval = 30 * 1000;
            this.gcTmr.Tick += new EventHandler(this.gcTmr_Tick);
            this.gcTmr.Start();
		}

		void StartUp()
		{
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mainModel = new CbModel.MainModel(this.components);
			this.mainModel.SynchronizingObject = this;
			this.mainModel.Started += new System.EventHandler(this.mainModel_Started);
			this.mainModel.Stopped += new System.EventHandler(this.mainModel_Stopped);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Name = "CommunityBar";
			this.Reorientable = false;
			this.Text = "CB";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CommunityBar_Closing);
			this.Load += new System.EventHandler(this.CommunityBar_Load);

		}
		#endregion

		[STAThread]
		static void Main() 
		{
			CommunityBar cb = new CommunityBar();
			Application.Run(cb);
		}

		private void CommunityBar_Load(object sender, System.EventArgs e)
		{
			// Any result other than OK, including a cancelled prompt, ends the application.
			if(DialogResult.OK != mainModel.PromptForLogin())
			{
				System.Windows.Forms.Application.Exit();
			}
            else
            {
                Connect();
            }
		}

		private void mainModel_Started(object sender, System.EventArgs e)
		{
			disconnectedButton.Visible = false;
			AddSection(places);
			if(mainModel.ContactsMode)
			{
				AddSection(contacts);
			}
		}

		private void CommunityBar_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            this.mainModel.Stop();
		}

		private void DisconnectedButton_Click(object sender, EventArgs e)
		{
			Connect();
		}

		void Connect()
		{
			// The button stays disabled until the Stopped handler enables it again, so it cannot
			// call Start twice while a connection is pending.
			this.disconnectedButton.Text = "Connecting";
			this.disconnectedButton.Enabled = false;
			mainModel.Start();
		}

		private void mainModel_Stopped(object sender, System.EventArgs e)
		{
			RemoveSection(places);
			RemoveSection(contacts);
			// Fresh section objects are made so the next Started adds new ones, not the ones just
			// removed.
			places = new PlacesSection(mainModel);
			if(this.mainModel.ContactsMode)
			{
				contacts = new ContactsSection(mainModel);
			}
			disconnectedButton.Text = "Disconnected. Connect?";
			disconnectedButton.Visible = true;
			disconnectedButton.Enabled = true;
		}

        private void gcTmr_Tick(object sender, System.EventArgs e)
        {
            GC.Collect();
        }
	}
}
