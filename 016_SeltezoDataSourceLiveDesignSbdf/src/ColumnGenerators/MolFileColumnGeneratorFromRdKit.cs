/*
 * Produces a binary column with each molecule's molfile text from RDKit's MolToMolBlock, called
 * with true.
 */
using GraphMolWrap;

namespace Seltezo.DataSource.LiveDesign.Sbdf.ColumnGenerators
{
	public class MolFileColumnGeneratorFromRdKit : BaseColumnGenerator
	{
		public MolFileColumnGeneratorFromRdKit() : base("Structure <MOLFILE>", "chemical/x-mdl-molfile")
		{
		}

		public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
		{
			return rdKitmolecule.MolToMolBlock(true);
		}
	}
}
