using System;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// A titled set of items inside a section, stacked top-down; its height follows its content.
	/// Clicking the header opens the group's tooltip.
	/// </summary>
	public class Group : UserControl
	{
		private System.Windows.Forms.Label headerLabel;
		private Section section;

		public Group()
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
			this.headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.headerLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.headerLabel.Name = "headerLabel";
			this.headerLabel.Size = new System.Drawing.Size(150, 16);
			this.headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.headerLabel.Click += new System.EventHandler(this.headerLabel_Click);
			// 
			// Group
			// 
			this.Controls.Add(this.headerLabel);
			this.Name = "Group";
			this.Size = new System.Drawing.Size(150, 16);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The section this group belongs to.
		/// </summary>
		public Section Section
		{
			get { return section; }
			set { section = value; }
		}

		/// <summary>
		/// Text of the group header.
		/// </summary>
		public string Title
		{
			get { return headerLabel.Text; }
			set { headerLabel.Text = value; }
		}

		/// <summary>
		/// Adds an item below the existing ones; null or already added items are ignored.
		/// </summary>
		public void AddItem(Item item)
		{
			if (item == null || this.Controls.Contains(item))
				return;
			item.Group = this;
			item.Dock = DockStyle.Top;
			this.Controls.Add(item);
			item.BringToFront();
		}

		/// <summary>
		/// Removes and disposes an item; null or unknown items are ignored.
		/// </summary>
		public void RemoveItem(Item item)
		{
			if (item == null || !this.Controls.Contains(item))
				return;
			this.Controls.Remove(item);
			item.Dispose();
		}

		/// <summary>
		/// Sets the header's back colour.
		/// </summary>
		public void SetMainColour(Color colour)
		{
			headerLabel.BackColor = colour;
		}

		/// <summary>
		/// Tooltip shown when the header is clicked; null means none. A new view is expected on each
		/// call, so the bar disposes it on close.
		/// </summary>
		public virtual TooltipView GetTooltipView()
		{
			return null;
		}

		/// <summary>
		/// Keeps the height equal to the header plus all items.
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
				bar.ShowTooltip(headerLabel, GetTooltipView(), null, true);
		}
	}
}
