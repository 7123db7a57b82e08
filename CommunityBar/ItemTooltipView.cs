/*
 * Tooltip for a model item, titled by the item's owner or, when there is none, by the item itself,
 * with the focus track bar shown. RefreshView resizes it to the requested content size plus the
 * title panel and track bar. It then fills it with the item's transient-focus control and applies
 * the place colour. Maximise asks the model item to separate.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CbModel;
using BarInterface;
namespace CommunityBar
{
	/// <summary>
	/// Summary description for ItemTooltipView.
	/// </summary>
	public class ItemTooltipView : TooltipView
	{
		CbModel.Item modelItem;
		private System.ComponentModel.Container components = null;

		public ItemTooltipView(BarInterface.Item viewItem, CbModel.Item modelItem) : base(viewItem)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.modelItem = modelItem;
			if(this.modelItem.Owner != null)
			{
				SetTitle(this.modelItem.Owner.ToString());
			}
			else
			{
				SetTitle(this.modelItem.ToString());
			}
			this.focusTrackBar.Visible = true;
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "ItemTooltipView";
		}
		#endregion


		public void RefreshView(Size size)
		{
			SetMainColour(this.modelItem.Place.Colour.BaseColour);
			int newWidth = size.Width;
			// The height adds the title panel and track bar to the content. For example, a 150 by
			// 150 request with a 20-pixel title panel and a 30-pixel track bar gives 150 by 200.
			int newHeight = this.titlePanel.Height + size.Height;
			newHeight += this.focusTrackBar.Height;
			this.Size = new Size(newWidth, newHeight);
			Control view = this.modelItem.GetTransientFocus(size);
			view.Dock = System.Windows.Forms.DockStyle.Fill;
			// Only an owned item gets its title refreshed; otherwise the constructor's title
			// stays.
			if(this.modelItem.Owner != null)
			{
				SetTitle(this.modelItem.Owner.ToString());
			}
			SetView(view);
			SetMainColour(this.modelItem.Place.Colour.BaseColour);
		}

		#region Event Handlers
		public override void Maximise()
		{
			this.modelItem.SeparateItem();
		}
		#endregion
	}
}
