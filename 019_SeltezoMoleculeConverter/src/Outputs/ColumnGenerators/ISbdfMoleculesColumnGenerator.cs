/*
 * Contract for one SBDF output column: CreateColumn gives its metadata, and
 * GetColumnValueForMolecule gives each molecule's value as a string.
 */
using Seltezo.MoleculeConverter.Common.Notifiers;
using GraphMolWrap;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.MoleculeConverter.Outputs.ColumnGenerators
{
    public interface ISbdfMoleculesColumnGenerator
    {
        SbdfColumnMetadata CreateColumn();
        string GetColumnValueForMolecule(ROMol rdKitmolecule);
        INotifier Notifier { get; set; }
    }
}
