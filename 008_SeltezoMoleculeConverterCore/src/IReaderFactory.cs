/*
 * Contract for creating a molecules reader and turning a ReaderInputArgDto into its input
 * argument.
 */
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Core.Inputs;

namespace Seltezo.MoleculeConverter.Core
{
    public interface IReaderFactory
    {
        IMoleculesReader CreateReader();
        IReaderInputArg CreateInputArg(ReaderInputArgDto dto);
    }
}
