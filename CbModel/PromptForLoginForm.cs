/*
 * Login dialog that fills its personal, webcam and server fields from a per-user registry key,
 * using built-in defaults for missing values. The constructor opens the key and holds it in rkey
 * until Dispose closes it. Clicking OK writes every field back to the key and sets the OK flag.
 * Callers read OK and the text properties once the dialog closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CbModel
{
	/// <summary>
	/// Summary description for PromptForLoginForm.
	/// </summary>
	public class PromptForLoginForm : Form
	{
		/// <summary>
		/// Registry path under HKEY_CURRENT_USER.
		/// </summary>
		private const string registryRoot="Software\\VB and VBA Program Settings\\PritavikCommunityBar\\UserProperties";
		private Label emailLbl;
		private TextBox emailText;
		private Label nameLbl;
		private GroupBox personalBox;
		private Label serverNameLbl;
		private Label machineLbl;
		private GroupBox serverBox;
		private TextBox nameText;
		private TextBox locationText;
		private TextBox serverNameText;
		private Button okBtn;
		private Button cancelBtn;
		/// <summary>
		/// Only okBtn_Click sets this, so Cancel or closing the window leaves it false.
		/// </summary>
		private bool ok;
		private RegistryKey rkey;
		private CheckBox cameraCheckBox;
		private System.Windows.Forms.Label videoLbl;
		private System.Windows.Forms.GroupBox webcamGroupBox;
		private System.Windows.Forms.Label largeVideoLbl;
		private System.Windows.Forms.CheckBox largeVideoCheckBox;
		private System.Windows.Forms.Label initialLbl;
		private System.Windows.Forms.TextBox initialTextBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PromptForLoginForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			ok=false;
			
			rkey=Registry.CurrentUser;
			// CreateSubKey opens the key or creates it, so the reads below also work on first run.
			// The key stays open for the writes in okBtn_Click.
			rkey=rkey.CreateSubKey(registryRoot) ;
			
			string stored=(string)rkey.GetValue("email");
			if(stored==null){
				emailText.Text="guest@anonymous.com";
			}else{
				emailText.Text=stored;
			}
			
			stored=(string)rkey.GetValue("displayName");
			if(stored==null){
				nameText.Text="anonymous";
			}else{
				nameText.Text=stored;
			}
			
			stored=(string)rkey.GetValue("cameraAvailable");
			if(stored==null){
				// The designer leaves this box unchecked, so checking it here raises
				// CheckedChanged and enables the large-video controls. A stored "false" causes no
				// change, so they stay disabled.
				cameraCheckBox.Checked=true;
			}else{
				cameraCheckBox.Checked=stored=="true";
			}
			
			stored=(string)rkey.GetValue("largeVideo");
			// A missing value, or anything other than "true", leaves the box unchecked.
			largeVideoCheckBox.Checked=stored=="true";
			
			stored=(string)rkey.GetValue("serverLocation");
			if(stored==null){
				locationText.Text="community.server.example";
			}else{
				locationText.Text=stored;
			}
			
			stored=(string)rkey.GetValue("serverName");
			if(stored==null){
				serverNameText.Text="23";
			}else{
				serverNameText.Text=stored;
			}
			
			stored=(string)rkey.GetValue("initials");
			if(stored==null){
				// With no stored initials, the first two characters of the display name are used,
				// for example "anonymous" gives "an". Math.Min stops Substring from throwing on a
				// shorter name, so "" gives "".
				int i=Math.Min(2,nameText.Text.Length);
				initialTextBox.Text=nameText.Text.Substring(0,i);
			}else{
				initialTextBox.Text=stored;
			}
			this.Text="Community Bar 3.2.2";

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
				// Closes the registry key opened in the constructor.
				rkey.Close();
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
			this.emailLbl = new System.Windows.Forms.Label();
			this.emailText = new System.Windows.Forms.TextBox();
			this.nameLbl = new System.Windows.Forms.Label();
			this.serverNameLbl = new System.Windows.Forms.Label();
			this.personalBox = new System.Windows.Forms.GroupBox();
			this.nameText = new System.Windows.Forms.TextBox();
			this.videoLbl = new System.Windows.Forms.Label();
			this.cameraCheckBox = new System.Windows.Forms.CheckBox();
			this.machineLbl = new System.Windows.Forms.Label();
			this.serverBox = new System.Windows.Forms.GroupBox();
			this.serverNameText = new System.Windows.Forms.TextBox();
			this.locationText = new System.Windows.Forms.TextBox();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.webcamGroupBox = new System.Windows.Forms.GroupBox();
			this.largeVideoCheckBox = new System.Windows.Forms.CheckBox();
			this.largeVideoLbl = new System.Windows.Forms.Label();
			this.initialLbl = new System.Windows.Forms.Label();
			this.initialTextBox = new System.Windows.Forms.TextBox();
			this.personalBox.SuspendLayout();
			this.serverBox.SuspendLayout();
			this.webcamGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// emailLbl
			// 
			this.emailLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.emailLbl.Location = new System.Drawing.Point(8, 24);
			this.emailLbl.Name = "emailLbl";
			this.emailLbl.Size = new System.Drawing.Size(112, 24);
			this.emailLbl.TabIndex = 0;
			this.emailLbl.Text = "Email address";
			this.emailLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// emailText
			// 
			this.emailText.Location = new System.Drawing.Point(120, 24);
			this.emailText.Name = "emailText";
			this.emailText.Size = new System.Drawing.Size(160, 20);
			this.emailText.TabIndex = 1;
			this.emailText.Text = "guest@anonymous.com";
			// 
			// nameLbl
			// 
			this.nameLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nameLbl.Location = new System.Drawing.Point(8, 64);
			this.nameLbl.Name = "nameLbl";
			this.nameLbl.Size = new System.Drawing.Size(104, 24);
			this.nameLbl.TabIndex = 2;
			this.nameLbl.Text = "Display Name";
			this.nameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// serverNameLbl
			// 
			this.serverNameLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.serverNameLbl.Location = new System.Drawing.Point(8, 64);
			this.serverNameLbl.Name = "serverNameLbl";
			this.serverNameLbl.Size = new System.Drawing.Size(104, 24);
			this.serverNameLbl.TabIndex = 3;
			this.serverNameLbl.Text = "Server Name";
			this.serverNameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// personalBox
			// 
			this.personalBox.Controls.Add(this.initialTextBox);
			this.personalBox.Controls.Add(this.initialLbl);
			this.personalBox.Controls.Add(this.nameText);
			this.personalBox.Controls.Add(this.emailLbl);
			this.personalBox.Controls.Add(this.emailText);
			this.personalBox.Controls.Add(this.nameLbl);
			this.personalBox.Location = new System.Drawing.Point(0, 8);
			this.personalBox.Name = "personalBox";
			this.personalBox.Size = new System.Drawing.Size(288, 136);
			this.personalBox.TabIndex = 4;
			this.personalBox.TabStop = false;
			this.personalBox.Text = "Personal Details";
			// 
			// nameText
			// 
			this.nameText.Location = new System.Drawing.Point(120, 64);
			this.nameText.Name = "nameText";
			this.nameText.Size = new System.Drawing.Size(160, 20);
			this.nameText.TabIndex = 3;
			this.nameText.Text = "guest";
			// 
			// videoLbl
			// 
			this.videoLbl.Location = new System.Drawing.Point(48, 24);
			this.videoLbl.Name = "videoLbl";
			this.videoLbl.Size = new System.Drawing.Size(152, 16);
			this.videoLbl.TabIndex = 5;
			this.videoLbl.Text = "Use Camera";
			this.videoLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cameraCheckBox
			// 
			this.cameraCheckBox.Location = new System.Drawing.Point(232, 16);
			this.cameraCheckBox.Name = "cameraCheckBox";
			this.cameraCheckBox.Size = new System.Drawing.Size(16, 24);
			this.cameraCheckBox.TabIndex = 4;
			this.cameraCheckBox.CheckedChanged += new System.EventHandler(this.cameraCheckBox_CheckedChanged);
			// 
			// machineLbl
			// 
			this.machineLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.machineLbl.Location = new System.Drawing.Point(8, 24);
			this.machineLbl.Name = "machineLbl";
			this.machineLbl.Size = new System.Drawing.Size(104, 24);
			this.machineLbl.TabIndex = 5;
			this.machineLbl.Text = "Server Location";
			this.machineLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// serverBox
			// 
			this.serverBox.Controls.Add(this.serverNameText);
			this.serverBox.Controls.Add(this.locationText);
			this.serverBox.Controls.Add(this.serverNameLbl);
			this.serverBox.Controls.Add(this.machineLbl);
			this.serverBox.Location = new System.Drawing.Point(0, 240);
			this.serverBox.Name = "serverBox";
			this.serverBox.Size = new System.Drawing.Size(288, 104);
			this.serverBox.TabIndex = 6;
			this.serverBox.TabStop = false;
			this.serverBox.Text = "Server Details";
			// 
			// serverNameText
			// 
			this.serverNameText.Location = new System.Drawing.Point(120, 64);
			this.serverNameText.Name = "serverNameText";
			this.serverNameText.Size = new System.Drawing.Size(160, 20);
			this.serverNameText.TabIndex = 7;
			this.serverNameText.Text = "23";
			// 
			// locationText
			// 
			this.locationText.Location = new System.Drawing.Point(120, 24);
			this.locationText.Name = "locationText";
			this.locationText.Size = new System.Drawing.Size(160, 20);
			this.locationText.TabIndex = 6;
			this.locationText.Text = "localhost";
			// 
			// okBtn
			// 
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.Location = new System.Drawing.Point(120, 352);
			this.okBtn.Name = "okBtn";
			this.okBtn.TabIndex = 7;
			this.okBtn.Text = "OK";
			this.okBtn.Click += new EventHandler(okBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(208, 352);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.TabIndex = 8;
			this.cancelBtn.Text = "Cancel";
			this.cancelBtn.Click += new EventHandler(cancelBtn_Click);
			// 
			// webcamGroupBox
			// 
			this.webcamGroupBox.Controls.Add(this.largeVideoCheckBox);
			this.webcamGroupBox.Controls.Add(this.largeVideoLbl);
			this.webcamGroupBox.Controls.Add(this.videoLbl);
			this.webcamGroupBox.Controls.Add(this.cameraCheckBox);
			this.webcamGroupBox.Location = new System.Drawing.Point(0, 152);
			this.webcamGroupBox.Name = "webcamGroupBox";
			this.webcamGroupBox.Size = new System.Drawing.Size(288, 80);
			this.webcamGroupBox.TabIndex = 9;
			this.webcamGroupBox.TabStop = false;
			this.webcamGroupBox.Text = "For Webcam Users";
			// 
			// largeVideoCheckBox
			// 
			this.largeVideoCheckBox.Enabled = false;
			this.largeVideoCheckBox.Location = new System.Drawing.Point(232, 48);
			this.largeVideoCheckBox.Name = "largeVideoCheckBox";
			this.largeVideoCheckBox.Size = new System.Drawing.Size(16, 24);
			this.largeVideoCheckBox.TabIndex = 7;
			// 
			// largeVideoLbl
			// 
			this.largeVideoLbl.Enabled = false;
			this.largeVideoLbl.Location = new System.Drawing.Point(48, 48);
			this.largeVideoLbl.Name = "largeVideoLbl";
			this.largeVideoLbl.Size = new System.Drawing.Size(160, 23);
			this.largeVideoLbl.TabIndex = 6;
			this.largeVideoLbl.Text = "Make my large video available";
			this.largeVideoLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// initialLbl
			// 
			this.initialLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.initialLbl.Location = new System.Drawing.Point(8, 104);
			this.initialLbl.Name = "initialLbl";
			this.initialLbl.Size = new System.Drawing.Size(104, 24);
			this.initialLbl.TabIndex = 4;
			this.initialLbl.Text = "Initials (2 letters)";
			this.initialLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// initialTextBox
			// 
			this.initialTextBox.Location = new System.Drawing.Point(120, 104);
			this.initialTextBox.Name = "initialTextBox";
			this.initialTextBox.Size = new System.Drawing.Size(160, 20);
			this.initialTextBox.TabIndex = 6;
			this.initialTextBox.Text = "GA";
			// 
			// PromptForLoginForm
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(296, 382);
			this.Controls.Add(this.webcamGroupBox);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.serverBox);
			this.Controls.Add(this.personalBox);
			this.Name = "PromptForLoginForm";
			this.Text = "IntroForm";
			this.personalBox.ResumeLayout(false);
			this.serverBox.ResumeLayout(false);
			this.webcamGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// The button's DialogResult closes the dialog after this runs. Check boxes are saved as
		/// "true" or "false", the strings the constructor compares against.
		/// </summary>
		private void okBtn_Click(object sender, EventArgs e){
			ok=true;
			rkey.SetValue("email",emailText.Text);
			rkey.SetValue("displayName",nameText.Text);
			rkey.SetValue("initials",initialTextBox.Text);
			rkey.SetValue("serverLocation",locationText.Text);
			rkey.SetValue("serverName",serverNameText.Text);
			if(cameraCheckBox.Checked){
				rkey.SetValue("cameraAvailable","true");
			}else{
				rkey.SetValue("cameraAvailable","false");
			}
			if(largeVideoCheckBox.Checked){
				rkey.SetValue("largeVideo","true");
			}else{
				rkey.SetValue("largeVideo","false");
			}
		}
		
		private void cancelBtn_Click(object sender, EventArgs e){
			this.Visible=false;
		}
		
		public bool OK{
			get{return ok;}
		}
		
		public string Email{
			get{return this.emailText.Text;}
		}
		
		public string ServerName{
			get{
				string loc=this.locationText.Text;
				string name=this.serverNameText.Text;
				return "tcp://"+loc+":"+name;
			}
		}
		
		public string DisplayName{
			get{return this.nameText.Text;}
		}
		
		public string Initials{
			get{return this.initialTextBox.Text;}
		}

		/// <summary>
		/// Large video can only be changed while the camera is checked, but its state is saved
		/// either way.
		/// </summary>
		private void cameraCheckBox_CheckedChanged(object sender, System.EventArgs e){
			if(cameraCheckBox.Checked){
				this.largeVideoCheckBox.Enabled=true;
				this.largeVideoLbl.Enabled=true;
			}else{
				this.largeVideoCheckBox.Enabled=false;
				this.largeVideoLbl.Enabled=false;
			}
		}
	}
}
