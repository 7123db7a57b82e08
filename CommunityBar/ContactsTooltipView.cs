/*
 * Tooltip for the contacts section with a text box. Pressing Return asks the owner to create a
 * contact list named by the box's text, then puts the placeholder text back. Maximise is
 * overridden to do nothing.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CbModel;
using BarInterface;
namespace CommunityBar
{
	/// <summary>
	/// Summary description for ContactsTooltipView.
	/// </summary>
	public class ContactsTooltipView : BarInterface.TooltipView
	{
		private System.Windows.Forms.TextBox newContactListTextBox;
		private CbModel.MainModel model;
		private System.ComponentModel.Container components = null;

		public ContactsTooltipView(MainModel model)
		{
			InitializeComponent();
			this.model = model;
			SetTitle("Add Contact Lists");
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
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.newContactListTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// newContactListTextBox
			// 
			this.newContactListTextBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.newContactListTextBox.Location = new System.Drawing.Point(0, 0);
			this.newContactListTextBox.Name = "newContactListTextBox";
			this.newContactListTextBox.Size = new System.Drawing.Size(150, 20);
			this.newContactListTextBox.TabIndex = 0;
			this.newContactListTextBox.Text = "[New Contact List Name]";
			this.newContactListTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.newContactListTextBox_KeyUp);
			// 
			// ContactsTooltipView
			// 
			this.itemPanel.Controls.Add(this.newContactListTextBox);
			this.Name = "ContactsTooltipView";
			this.ResumeLayout(false);

		}

		private void newContactListTextBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Return)
			{
				// Only Return triggers creation; other keys just edit the text.
				string listName = this.newContactListTextBox.Text;
				this.model.Owner.CreateContactList(listName);
				this.newContactListTextBox.Text = "[New Contact List Name]";
			}
		}

		override public void Maximise()
		{

		}
	}
}
