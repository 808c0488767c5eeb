/*
 * Produces a String column holding each molecule's InChI, computed by RDKit. The
 * extra-return-values object is created only for the call and is not read.
 */
using GraphMolWrap;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.DataSource.LiveDesign.Sbdf.ColumnGenerators
{
	public class InChiColumnGeneratorFromRDKit : BaseColumnGenerator
	{
		public InChiColumnGeneratorFromRDKit() : base("Structure <InChi>", "chemical/x-inchi", SbdfValueType.String)
		{
		}
		public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
		{

			return RDKFuncs.MolToInchi(rdKitmolecule, new ExtraInchiReturnValues());
		}
	}
}
