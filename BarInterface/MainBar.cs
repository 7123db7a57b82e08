using System;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// The sidebar window: a narrow form at the right edge of the primary screen whose sections
	/// stack top-down. It also hosts the single open tooltip, in a borderless form just left of the
	/// bar.
	/// </summary>
	public class MainBar : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel sectionsPanel;
		private System.Windows.Forms.Timer tooltipTimer;
		private bool reorientable;
		private Form tooltipForm;
		private TooltipView tooltipView;
		private Control tooltipAnchor;
		private Item tooltipItem;
		private bool disposeTooltipView;

		public MainBar()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				CloseTooltip();
				components.Dispose();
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
			this.sectionsPanel = new System.Windows.Forms.Panel();
			this.tooltipTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// sectionsPanel
			// 
			this.sectionsPanel.AutoScroll = true;
			this.sectionsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sectionsPanel.Name = "sectionsPanel";
			// 
			// tooltipTimer
			// 
			this.tooltipTimer.Interval = 300;
			this.tooltipTimer.Tick += new System.EventHandler(this.tooltipTimer_Tick);
			// 
			// MainBar
			// 
			this.ClientSize = new System.Drawing.Size(170, 600);
			this.Controls.Add(this.sectionsPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "MainBar";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Whether the bar may move to another screen edge; only stored.
		/// </summary>
		public bool Reorientable
		{
			get { return reorientable; }
			set { reorientable = value; }
		}

		/// <summary>
		/// Puts the bar along the right edge of the working area before the Load handlers run.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			this.Bounds = new Rectangle(area.Right - 170, area.Top, 170, area.Height);
			base.OnLoad(e);
		}

		/// <summary>
		/// Adds a section below the others; null or already added sections are ignored.
		/// </summary>
		public void AddSection(Section section)
		{
			if (section == null || sectionsPanel.Controls.Contains(section))
				return;
			section.Dock = DockStyle.Top;
			sectionsPanel.Controls.Add(section);
			section.BringToFront();
		}

		/// <summary>
		/// Removes and disposes a section; null or unknown sections are ignored.
		/// </summary>
		public void RemoveSection(Section section)
		{
			if (section == null || !sectionsPanel.Controls.Contains(section))
				return;
			sectionsPanel.Controls.Remove(section);
			section.Dispose();
		}

		/// <summary>
		/// Shows view left of the bar, level with anchor, closing any open tooltip first. The view
		/// is disposed on close only if disposeView is set.
		/// </summary>
		internal void ShowTooltip(Control anchor, TooltipView view, Item item, bool disposeView)
		{
			CloseTooltip();
			if (view == null)
				return;
			tooltipAnchor = anchor;
			tooltipView = view;
			tooltipItem = item;
			disposeTooltipView = disposeView;
			tooltipForm = new Form();
			tooltipForm.FormBorderStyle = FormBorderStyle.None;
			tooltipForm.ShowInTaskbar = false;
			tooltipForm.TopMost = true;
			tooltipForm.StartPosition = FormStartPosition.Manual;
			view.Location = new Point(0, 0);
			tooltipForm.Controls.Add(view);
			view.Resize += new EventHandler(tooltipView_Resize);
			tooltipView_Resize(view, EventArgs.Empty);
			tooltipForm.Show();
			tooltipTimer.Start();
			if (item != null)
				item.logDisplayTooltip();
		}

		/// <summary>
		/// Closes the open tooltip, if any; the view is taken out before its form is disposed.
		/// </summary>
		internal void CloseTooltip()
		{
			if (tooltipForm == null)
				return;
			tooltipTimer.Stop();
			Form form = tooltipForm;
			Item item = tooltipItem;
			tooltipForm = null;
			tooltipItem = null;
			tooltipView.Resize -= new EventHandler(tooltipView_Resize);
			form.Controls.Remove(tooltipView);
			form.Dispose();
			if (disposeTooltipView)
				tooltipView.Dispose();
			tooltipView = null;
			tooltipAnchor = null;
			if (item != null)
				item.logCloseTooltip();
		}

		private void tooltipView_Resize(object sender, EventArgs e)
		{
			if (tooltipForm == null || tooltipAnchor.IsDisposed)
				return;
			tooltipForm.ClientSize = tooltipView.Size;
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			int top = Math.Min(tooltipAnchor.PointToScreen(Point.Empty).Y, area.Bottom - tooltipForm.Height);
			tooltipForm.Location = new Point(this.Left - tooltipForm.Width, Math.Max(top, area.Top));
		}

		/// <summary>
		/// Closes an unlocked tooltip once the cursor has left both it and the clicked control,
		/// unless another form of the program is active or a modal dialog is open.
		/// </summary>
		private void tooltipTimer_Tick(object sender, EventArgs e)
		{
			if (tooltipForm == null)
				return;
			if (tooltipAnchor.IsDisposed || tooltipAnchor.FindForm() != this)
			{
				CloseTooltip();
				return;
			}
			Form active = Form.ActiveForm;
			if (tooltipView.Locked || (active != null && active != this && active != tooltipForm))
				return;
			foreach (Form f in Application.OpenForms)
			{
				if (f.Modal)
					return;
			}
			Point p = Cursor.Position;
			if (!tooltipForm.Bounds.Contains(p) && !tooltipAnchor.RectangleToScreen(tooltipAnchor.ClientRectangle).Contains(p))
				CloseTooltip();
		}
	}
}
