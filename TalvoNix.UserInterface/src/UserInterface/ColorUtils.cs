using System;
using System.Drawing;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Colour helpers for grid cell styles.
	/// </summary>
	public static class ColorUtils
	{
		/// <summary>
		/// The colour made darker (factor below 0, down to -1 = black) or lighter (factor above
		/// 0, up to 1 = white); 0 leaves it as it is. The alpha value is kept.
		/// </summary>
		public static Color AdjustColorBrightness(Color color, float correctionFactor)
		{
			correctionFactor = Math.Max(-1f, Math.Min(1f, correctionFactor));
			float red = color.R;
			float green = color.G;
			float blue = color.B;

			if (correctionFactor < 0)
			{
				correctionFactor = 1 + correctionFactor;
				red *= correctionFactor;
				green *= correctionFactor;
				blue *= correctionFactor;
			}
			else
			{
				red = (255 - red) * correctionFactor + red;
				green = (255 - green) * correctionFactor + green;
				blue = (255 - blue) * correctionFactor + blue;
			}

			return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
		}
	}
}
