using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using Seltezo.RDKit.Common;

namespace Seltezo.RDKit.Common
{
	/// <summary>
	/// Options to generate image from molecule
	/// </summary>
	[Serializable]
	public class ConverterOption
	{
		#region Constructors

		public ConverterOption()
		{
		}

		public const double MinBondsWidth = 1.0;

		#endregion

		#region Properties

		public ImageSize ImageSize { get; set; }

		public bool AddAtomIndices { get; set; }

		/// <summary>
		/// Stored as an ARGB int rather than a Color so the option stays serializable; PowderBlue
		/// forced to full opacity.
		/// </summary>
		public int DefaultColorAsArgb { get; set; } = HighlightGroup.DefaultColor;

		public List<HighlightGroup> HighlightedAtoms { get; set; } = new List<HighlightGroup>();

		public List<HighlightGroup> HighlightedBonds { get; set; } = new List<HighlightGroup>();

		public bool TransparentBackground { get; set; } = true;

		public bool ShowHighlights { get; set; } = true;

		public double BondsWidth { get; set; } = 1.0;

		public double AtomsHighlightRadius { get; set; } = 0.25;

		public int BondHighlightMultiplier { get; set; } = 20;

		public double MultipleBondOffset { get; set; } = 0.2;

		public double FixedScale { get; set; } = 1.0;

		public bool AddStereoAnnotation { get; set; } = true;

		public bool ShowSGroups { get; set; } = true;

		#endregion

		#region Methods

		#region Atoms

		/// <summary>
		/// Highlight atom given index in the molecule with a color (color can be defined in RGB format, Argb format or by a color name ("red","bleu"...))
		/// </summary>
		/// <param name="index"></param>
		/// <param name="color"></param>
		public void AddHighlightedAtom(int index, string color = null)
		{
			// A null, empty or whitespace colour falls back to DefaultColorAsArgb as read at call
			// time, so changing the default later does not recolour atoms already added.
			int colorAsArgb = string.IsNullOrWhiteSpace(color) ? DefaultColorAsArgb : HighlightGroup.GetColorFromString(color).ToArgb();
			// Atoms sharing a colour share one group, so each colour appears at most once in
			// HighlightedAtoms; colours are compared by their full ARGB value, alpha included.
			var highlightGroup = HighlightedAtoms.FirstOrDefault(group => group.ColorAsArgb == colorAsArgb);
			if (highlightGroup == null)
			{
				highlightGroup = new HighlightGroup { ColorAsArgb = colorAsArgb };
				HighlightedAtoms.Add(highlightGroup);
			}

			// The group holds a set, so adding the same index twice has no effect.
			highlightGroup.Add(index);
		}

		#endregion

		#region Bonds

		/// <summary>
		/// Highlight bond given index in the molecule with a color (color can be defined in RGB format, Argb format or by a color name ("red","bleu"...))
		/// </summary>
		/// <param name="index"></param>
		/// <param name="color"></param>
		public void AddHighlightedBonds(int index, string color = null)
		{
			// Same colour resolution as for atoms: blank input uses DefaultColorAsArgb.
			int colorAsArgb = string.IsNullOrWhiteSpace(color) ? DefaultColorAsArgb : HighlightGroup.GetColorFromString(color).ToArgb();
			// One group per ARGB colour; a bond index added under two colours ends up in both
			// groups.
			var highlightGroup = HighlightedBonds.FirstOrDefault(group => group.ColorAsArgb == colorAsArgb);
			if (highlightGroup == null)
			{
				highlightGroup = new HighlightGroup { ColorAsArgb = colorAsArgb };
				HighlightedBonds.Add(highlightGroup);
			}

			highlightGroup.Add(index);
		}
		#endregion

		#endregion
	}
}
