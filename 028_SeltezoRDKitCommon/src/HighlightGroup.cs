using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Seltezo.RDKit.Common
{
	/// <summary>
	/// Regroup a collection of identical atoms (like atom list or bond list) and the color that must be used to highlight it in an image
	/// </summary>
	[Serializable]
	public class HighlightGroup
	{
		public static readonly int DefaultColor = Color.FromArgb(255, Color.PowderBlue).ToArgb();
		/// <summary>
		/// Accepts #RGB or #RRGGBB hex, rgb()/rgba() with three 0–999 integers and an optional 0–1
		/// alpha, or a bare alphabetic name.
		/// </summary>
		private static readonly Regex HtmlColorRegexp = new Regex("^#([0-9a-fA-F]{3}|[0-9a-fA-F]{6})$|^(rgb|rgba)\\(\\s*(\\d{1,3}\\s*,\\s*){2}\\d{1,3}(,\\s*(0(\\.\\d+)?|1(\\.0+)?))?\\s*\\)$|^[a-zA-Z]+$");

		public HashSet<int> Indexes { get; set; } = new HashSet<int>();

		public int ColorAsArgb { get; set; } = DefaultColor;

		#region Constructors

		public HighlightGroup()
		{
		}

		public HighlightGroup(IEnumerable<int> listOfIndex)
		{
			Indexes = new HashSet<int>(listOfIndex);
			ColorAsArgb = DefaultColor;
		}

		#endregion

		#region Methods

		#region Add

		public void Add(int atomIndex)
		{
			Indexes.Add(atomIndex);
		}

		#endregion

		#region Color

		public static bool IsHtmlColor(string colorAsString)
		{
			// A null string makes IsMatch throw; callers in ConverterOption filter blanks first.
			return HtmlColorRegexp.IsMatch(colorAsString);
		}

		public static Color GetColorFromString( string color )
		{
			// rgb()/rgba() passes the pattern but FromHtml cannot read it, so it is read here.
			// Strings failing the pattern, and names FromHtml rejects, go to Color.FromName, which
			// does not throw on an unknown name.
			try
			{
				Match rgb = Regex.Match(color, @"^rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*(?:,\s*([\d.]+))?\s*\)$");
				if (rgb.Success)
				{
					int alpha = rgb.Groups[4].Success ? (int)(double.Parse(rgb.Groups[4].Value, CultureInfo.InvariantCulture) * 255) : 255;
					Func<int, int> channel = group => Math.Min(255, int.Parse(rgb.Groups[group].Value));
					return Color.FromArgb(alpha, channel(1), channel(2), channel(3));
				}
				return IsHtmlColor(color) ? ColorTranslator.FromHtml(color) : Color.FromName(color);
			}
			catch (Exception)
			{
				return Color.FromName(color);
			}
		}

		public static RDKitColor GetRdkitColor(int atomColorAsArgb)
		{
			return RDKitColor.FromArgb(atomColorAsArgb);
		}
		#endregion

		#endregion
	}
}
