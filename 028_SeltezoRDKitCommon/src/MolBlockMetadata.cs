/*
 * Reads the highlighted atom and bond indices from the HILITE collection of a V3000 mol block at
 * construction. It fills two public lists, which stay empty when no matching collection is found.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Seltezo.RDKit.Common.Utils;

namespace Seltezo.RDKit.Common
{
	public class MolBlockMetadata
	{
		public List<int> HighlightAtoms { get; set; } = new List<int>();
		public List<int> HighlightBonds { get; set; } = new List<int>();

		public MolBlockMetadata( string moleculeInMolBlockFormat )
		{
			ExtractMetaData(moleculeInMolBlockFormat);
		}

		private void ExtractMetaData( string moleculeInMolBlockFormat )
		{
			// The atom pattern stops at the first ATOMS=( after the collection header, while the
			// bond pattern runs on to the last BONDS=(. The list classes admit digits, spaces,
			// '-', 'M' and 'V', so wrapped continuation lines are captured too.
			var regexOfHighlightedAtoms = new Regex(@"M\s+V30 BEGIN COLLECTION\s*\nM\s+V30\s+MDLV30\/HILITE(.|[\n])*?ATOMS=\((?<NumberOfHighlightedAtoms>\d+)\s+(?<ListOfHighlightedAtoms>[\d\s-MV]+)\)", RegexOptions.Multiline);
			var regexOfHighlightedBonds = new Regex(@"M\s+V30 BEGIN COLLECTION\s*\nM\s+V30\s+MDLV30\/HILITE(.|[\n])*BONDS=\((?<NumberOfHighlightedBonds>\d+)\s+(?<ListOfHighlightedBonds>[\d\s-MV]+)\)", RegexOptions.Multiline);

			Match matchOfHighlightedAtoms = regexOfHighlightedAtoms.Match(moleculeInMolBlockFormat);
			if (matchOfHighlightedAtoms.Success)
			{
				// The leading count is a separate group and is left out, and each continuation
				// break collapses to one space, so "3 1 2 -\nM  V30 5" yields 1, 2 and 5.
				var atomList = Regex.Replace(matchOfHighlightedAtoms.Groups["ListOfHighlightedAtoms"].Value,@"\s+-\s+\r*\n*M\s+V30\s*", " ").Trim();
				string[] listOfAtom = atomList.Split(' ');
				foreach ( string value in listOfAtom )
				{
					HighlightAtoms.Add(int.Parse(value));
				}
			}

			Match matchOfHighlightedBonds = regexOfHighlightedBonds.Match(moleculeInMolBlockFormat);
			if (matchOfHighlightedBonds.Success)
			{
				var bondList = Regex.Replace(matchOfHighlightedBonds.Groups["ListOfHighlightedBonds"].Value,@"\s+-\s+\r*\n*M\s+V30\s*", " ").Trim();
				string[] listOfBond = bondList.Split(' ');
				foreach ( string value in listOfBond )
				{
					HighlightBonds.Add(int.Parse(value));
				}
			}
		}
	}
}
