/*
 * Defines one SBDF column through CreateColumn and computes its string value per molecule,
 * synchronously or asynchronously; IsIOBound marks I/O-bound generators.
 */
using System.Threading.Tasks;
using GraphMolWrap;
using Spotfire.Dxp.Data.Formats.Sbdf;
using Seltezo.MoleculeConverter.Common.Notifiers;

namespace Seltezo.MoleculeConverter.Core.Outputs.ColumnGenerators
{
    public interface ISbdfMoleculesColumnGenerator
    {
        SbdfColumnMetadata CreateColumn();
        string GetColumnValueForMolecule(ROMol rdKitmolecule);
        Task<string> GetColumnValueForMoleculeAsync(ROMol rdKitmolecule);
        bool IsIOBound { get; }
        INotifier Notifier { get; set; }
    }
}
