using System;
using System.Drawing;

namespace ColourGenerator
{
	/// <summary>
	/// The colour scheme of a place, derived from its base colour.
	/// </summary>
	public class ColourGenerator
	{
		private Color baseColour;

		public ColourGenerator(Color baseColour)
		{
			this.baseColour = baseColour;
		}

		/// <summary>
		/// The place's own colour, used for backgrounds.
		/// </summary>
		public Color BaseColour
		{
			get { return baseColour; }
		}

		/// <summary>
		/// The highlight for something new: the opposite hue of the base colour at full
		/// saturation, lightened a little so text stays readable.
		/// </summary>
		public Color NewColour
		{
			get
			{
				float h = ((baseColour.GetHue() + 180) % 360) / 60;
				int x = (int)(255 * (1 - Math.Abs(h % 2 - 1)));
				int[] rgb;
				switch ((int)h)
				{
					case 0: rgb = new int[] { 255, x, 0 }; break;
					case 1: rgb = new int[] { x, 255, 0 }; break;
					case 2: rgb = new int[] { 0, 255, x }; break;
					case 3: rgb = new int[] { 0, x, 255 }; break;
					case 4: rgb = new int[] { x, 0, 255 }; break;
					default: rgb = new int[] { 255, 0, x }; break;
				}
				return Color.FromArgb((rgb[0] + 255) / 2, (rgb[1] + 255) / 2, (rgb[2] + 255) / 2);
			}
		}

		/// <summary>
		/// A darker shade of the base colour, for buttons.
		/// </summary>
		public Color DarkColour
		{
			get { return Color.FromArgb(baseColour.R / 2, baseColour.G / 2, baseColour.B / 2); }
		}
	}
}
