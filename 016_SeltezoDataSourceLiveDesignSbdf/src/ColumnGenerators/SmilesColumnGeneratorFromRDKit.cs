/*
 * Produces a String column with each molecule's SMILES from RDKit, asking for isomeric (stereo)
 * output without kekulisation.
 */
using GraphMolWrap;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.DataSource.LiveDesign.Sbdf.ColumnGenerators
{
	public class SmilesColumnGeneratorFromRDKit : BaseColumnGenerator
	{
		public SmilesColumnGeneratorFromRDKit() : base("Structure <SMILES>", "chemical/x-daylight-smiles", SbdfValueType.String)
		{ }

		public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
		{
			return rdKitmolecule.MolToSmiles(true, false);
		}
	}
}
