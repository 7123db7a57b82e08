using System;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// A titled part of the bar holding groups stacked top-down; its height follows its content.
	/// Clicking the header opens the section's tooltip.
	/// </summary>
	public class Section : UserControl
	{
		private System.Windows.Forms.Label headerLabel;

		public Section()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.headerLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// headerLabel
			// 
			this.headerLabel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.headerLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.headerLabel.ForeColor = System.Drawing.Color.White;
			this.headerLabel.Name = "headerLabel";
			this.headerLabel.Size = new System.Drawing.Size(150, 20);
			this.headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.headerLabel.Click += new System.EventHandler(this.headerLabel_Click);
			// 
			// Section
			// 
			this.Controls.Add(this.headerLabel);
			this.Name = "Section";
			this.Size = new System.Drawing.Size(150, 20);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Text of the section header.
		/// </summary>
		public string Title
		{
			get { return headerLabel.Text; }
			set { headerLabel.Text = value; }
		}

		/// <summary>
		/// Adds a group below the existing ones; null or already added groups are ignored.
		/// </summary>
		public void AddGroup(Group group)
		{
			if (group == null || this.Controls.Contains(group))
				return;
			group.Section = this;
			group.Dock = DockStyle.Top;
			this.Controls.Add(group);
			group.BringToFront();
		}

		/// <summary>
		/// Removes and disposes a group; null or unknown groups are ignored.
		/// </summary>
		public void RemoveGroup(Group group)
		{
			if (group == null || !this.Controls.Contains(group))
				return;
			this.Controls.Remove(group);
			group.Dispose();
		}

		/// <summary>
		/// Tooltip shown when the header is clicked; null means none. The view is reused, so the
		/// bar does not dispose it.
		/// </summary>
		public virtual TooltipView GetTooltipView()
		{
			return null;
		}

		/// <summary>
		/// Keeps the height equal to the header plus all groups.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			int height = 0;
			foreach (Control c in this.Controls)
				height += c.Height;
			this.Height = height;
		}

		private void headerLabel_Click(object sender, System.EventArgs e)
		{
			MainBar bar = FindForm() as MainBar;
			if (bar != null)
				bar.ShowTooltip(headerLabel, GetTooltipView(), null, false);
		}
	}
}
