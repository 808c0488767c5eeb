/*
 * Composites a foreground color over a background color using their alpha channels. All the math
 * is done on fractions of 255, and the result is scaled back to bytes.
 */
using System.Drawing;

namespace Seltezo.RDKit.Common.Utils
{
	public static class ColorExtensions
	{
		private const float Divisor = 255;

		/// <summary>
		/// Blend a color by another one according to a transparency defined in alpha channel 
		/// </summary>
		/// <param name="backColor"></param>
		/// <param name="foreColor"></param>
		/// <returns></returns>
		public static Color AlphaBlend(this Color backColor, Color foreColor)
		{
			var alpha = foreColor.A / Divisor;
			var r1 = foreColor.R / Divisor;
			var g1 = foreColor.G / Divisor;
			var b1 = foreColor.B / Divisor;

			var alpha2 = backColor.A / Divisor;
			var r2 = backColor.R / Divisor;
			var g2 = backColor.G / Divisor;
			var b2 = backColor.B / Divisor;

			var outAlpha = alpha + alpha2 - alpha * alpha2;


			// Reached only when both alphas are zero; returning early avoids dividing by zero
			// below.
			if (outAlpha <= 0)
				return Color.Transparent;

			// The first two terms sum to alpha times r1, so a 20% red over opaque white gives
			// outAlpha 1 and green of about 204.
			var outR = (alpha * (1 - alpha2) * r1 + alpha * alpha2 * r1 + (1 - alpha) * alpha2 * r2) / outAlpha;
			var outG = (alpha * (1 - alpha2) * g1 + alpha * alpha2 * g1 + (1 - alpha) * alpha2 * g2) / outAlpha;
			var outB = (alpha * (1 - alpha2) * b1 + alpha * alpha2 * b1 + (1 - alpha) * alpha2 * b2) / outAlpha;


			return Color.FromArgb((int)(outAlpha * Divisor), (int)(outR * Divisor), (int)(outG * Divisor), (int)(outB * Divisor));
		}
	}
}
