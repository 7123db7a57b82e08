using System;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// Content of a tooltip: a title bar with maximise and lock buttons, the view area, and a
	/// focus slider (hidden unless a subclass shows it) that sets the item's height.
	/// </summary>
	public class TooltipView : UserControl
	{
		protected System.Windows.Forms.Panel titlePanel;
		protected System.Windows.Forms.Panel itemPanel;
		protected System.Windows.Forms.TrackBar focusTrackBar;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Button maxButton;
		private System.Windows.Forms.Button lockButton;
		private Item item;
		private bool locked;

		public TooltipView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A view for an item's tooltip; the slider and the buttons report to that item.
		/// </summary>
		public TooltipView(Item viewItem) : this()
		{
			this.item = viewItem;
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.itemPanel = new System.Windows.Forms.Panel();
			this.titlePanel = new System.Windows.Forms.Panel();
			this.titleLabel = new System.Windows.Forms.Label();
			this.maxButton = new System.Windows.Forms.Button();
			this.lockButton = new System.Windows.Forms.Button();
			this.focusTrackBar = new System.Windows.Forms.TrackBar();
			this.titlePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.focusTrackBar)).BeginInit();
			this.SuspendLayout();
			// 
			// itemPanel
			// 
			this.itemPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemPanel.Name = "itemPanel";
			this.itemPanel.Size = new System.Drawing.Size(150, 150);
			// 
			// titlePanel
			// 
			this.titlePanel.Controls.Add(this.titleLabel);
			this.titlePanel.Controls.Add(this.maxButton);
			this.titlePanel.Controls.Add(this.lockButton);
			this.titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(150, 24);
			// 
			// titleLabel
			// 
			this.titleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.titleLabel.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// maxButton
			// 
			this.maxButton.Dock = System.Windows.Forms.DockStyle.Right;
			this.maxButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.maxButton.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.maxButton.Name = "maxButton";
			this.maxButton.Size = new System.Drawing.Size(30, 24);
			this.maxButton.Text = "Max";
			this.maxButton.Click += new System.EventHandler(this.maxButton_Click);
			// 
			// lockButton
			// 
			this.lockButton.Dock = System.Windows.Forms.DockStyle.Right;
			this.lockButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lockButton.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lockButton.Name = "lockButton";
			this.lockButton.Size = new System.Drawing.Size(40, 24);
			this.lockButton.Text = "Lock";
			this.lockButton.Click += new System.EventHandler(this.lockButton_Click);
			// 
			// focusTrackBar
			// 
			this.focusTrackBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.focusTrackBar.Maximum = 100;
			this.focusTrackBar.Minimum = 5;
			this.focusTrackBar.Name = "focusTrackBar";
			this.focusTrackBar.Size = new System.Drawing.Size(150, 42);
			this.focusTrackBar.TickFrequency = 5;
			this.focusTrackBar.Value = 50;
			this.focusTrackBar.Visible = false;
			this.focusTrackBar.Scroll += new System.EventHandler(this.focusTrackBar_Scroll);
			// 
			// TooltipView
			// 
			this.Controls.Add(this.itemPanel);
			this.Controls.Add(this.titlePanel);
			this.Controls.Add(this.focusTrackBar);
			this.Name = "TooltipView";
			this.Size = new System.Drawing.Size(150, 174);
			this.titlePanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.focusTrackBar)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// True while the lock button keeps the tooltip open.
		/// </summary>
		internal bool Locked { get { return locked; } }

		/// <summary>
		/// Sets the text of the title bar.
		/// </summary>
		public void SetTitle(string title)
		{
			titleLabel.Text = title;
		}

		/// <summary>
		/// Sets the back colour of the view and its title bar.
		/// </summary>
		public void SetMainColour(Color colour)
		{
			this.BackColor = colour;
			titlePanel.BackColor = colour;
		}

		/// <summary>
		/// Disposes whatever the view area held and shows view there, docked to fill.
		/// </summary>
		public void SetView(Control view)
		{
			itemPanel.SuspendLayout();
			for (int i = itemPanel.Controls.Count - 1; i >= 0; i--)
			{
				Control old = itemPanel.Controls[i];
				if (old != view)
				{
					itemPanel.Controls.Remove(old);
					old.Dispose();
				}
			}
			if (view != null)
			{
				view.Dock = DockStyle.Fill;
				itemPanel.Controls.Add(view);
			}
			itemPanel.ResumeLayout(true);
		}

		/// <summary>
		/// Called by the maximise button; shows the content in a separate window. Does nothing here.
		/// </summary>
		public virtual void Maximise()
		{
		}

		/// <summary>
		/// Shows the item's current focus on the slider whenever the view appears.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (this.Visible && item != null)
				focusTrackBar.Value = Math.Min(Math.Max(item.UserFocus, focusTrackBar.Minimum), focusTrackBar.Maximum);
		}

		private void maxButton_Click(object sender, System.EventArgs e)
		{
			Maximise();
			if (item != null)
				item.logDisplaySeparate();
		}

		private void lockButton_Click(object sender, System.EventArgs e)
		{
			locked = !locked;
			lockButton.Text = locked ? "Locked" : "Lock";
			if (item != null)
				item.logLockChange(locked ? "locked" : "unlocked");
		}

		private void focusTrackBar_Scroll(object sender, System.EventArgs e)
		{
			if (item != null)
			{
				item.UserFocus = focusTrackBar.Value;
				item.logFocusChange(focusTrackBar.Value);
			}
		}
	}
}
