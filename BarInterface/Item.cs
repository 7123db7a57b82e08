using System;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// A tile in a group. Its height is the user focus and its content comes from GetView;
	/// clicking the content opens the item's tooltip and the small close button removes it.
	/// </summary>
	public abstract class Item : UserControl
	{
		private System.Windows.Forms.Button closeButton;
		private Group group;
		private Control view;
		private int focus;

		public Item()
		{
			this.focus = 50;
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && view != null )
			{
				// Views are often owned by the model, so they are detached rather than disposed.
				hookClick(view, false);
				this.Controls.Remove(view);
				view = null;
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
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.closeButton.Font = new System.Drawing.Font("Tahoma", 5.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.closeButton.Location = new System.Drawing.Point(131, 1);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(18, 18);
			this.closeButton.Text = "x";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// Item
			// 
			this.Controls.Add(this.closeButton);
			this.Name = "Item";
			this.Size = new System.Drawing.Size(150, 50);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The group this item belongs to.
		/// </summary>
		public Group Group
		{
			get { return group; }
			set { group = value; }
		}

		/// <summary>
		/// Height of the tile, kept within MinHeight and MaxHeight when read. Setting it rebuilds
		/// the view.
		/// </summary>
		public int UserFocus
		{
			get { return Math.Min(Math.Max(focus, MinHeight), MaxHeight); }
			set
			{
				focus = value;
				ResetView();
			}
		}

		/// <summary>
		/// Largest height of the tile.
		/// </summary>
		public virtual int MaxHeight { get { return 100; } }

		/// <summary>
		/// Smallest height of the tile.
		/// </summary>
		public virtual int MinHeight { get { return 5; } }

		/// <summary>
		/// Replaces the shown view with GetView(UserFocus) and resizes the tile to UserFocus. The
		/// old view is removed but not disposed.
		/// </summary>
		public void ResetView()
		{
			Control newView = GetView(UserFocus);
			this.SuspendLayout();
			if (view != null && view != newView)
			{
				hookClick(view, false);
				this.Controls.Remove(view);
			}
			view = newView;
			if (view != null)
			{
				view.Dock = DockStyle.Fill;
				this.Controls.Add(view);
				hookClick(view, true);
			}
			this.Height = UserFocus;
			closeButton.BringToFront();
			this.ResumeLayout(true);
		}

		/// <summary>
		/// Hides the close button for good.
		/// </summary>
		public void hideCloseButton()
		{
			closeButton.Visible = false;
		}

		/// <summary>
		/// Removes the item from its group.
		/// </summary>
		protected virtual void closeButton_Click(object sender, System.EventArgs e)
		{
			if (Group != null)
				Group.RemoveItem(this);
		}

		/// <summary>
		/// The tile content for the given focus (height).
		/// </summary>
		public abstract Control GetView(int focus);

		/// <summary>
		/// Tooltip shown when the tile is clicked; null means none. It is not disposed on close.
		/// </summary>
		public abstract TooltipView GetTooltipView();

		/// <summary>
		/// Logging hooks for tooltips, separate windows, closing, focus and lock changes; empty
		/// here.
		/// </summary>
		public virtual void logDisplayTooltip()
		{
		}
		public virtual void logCloseTooltip()
		{
		}
		public virtual void logDisplaySeparate()
		{
		}
		public virtual void logCloseSeparate()
		{
		}
		public virtual void logCloseTile(bool master, string owner)
		{
		}
		public virtual void logFocusChange(int focus)
		{
		}
		public virtual void logLockChange(string locked)
		{
		}

		/// <summary>
		/// Hooks or unhooks the tooltip click on c and its descendants, at most once each.
		/// </summary>
		private void hookClick(Control c, bool hook)
		{
			c.Click -= new EventHandler(view_Click);
			if (hook)
				c.Click += new EventHandler(view_Click);
			foreach (Control child in c.Controls)
				hookClick(child, hook);
		}

		private void view_Click(object sender, EventArgs e)
		{
			MainBar bar = FindForm() as MainBar;
			if (bar != null)
				bar.ShowTooltip(this, GetTooltipView(), this, false);
		}
	}
}
