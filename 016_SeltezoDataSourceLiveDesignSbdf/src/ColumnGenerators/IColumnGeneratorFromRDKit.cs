/*
 * Each generator supplies column metadata, then one string value per molecule.
 */
using GraphMolWrap;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.DataSource.LiveDesign.Sbdf.ColumnGenerators
{
	public interface IColumnGeneratorFromRDKit
	{
		SbdfColumnMetadata CreateColumn();
		string GetColumnValueForMolecule(ROMol rdKitmolecule);
	}
}
