/*
 * Contract for creating a molecules writer and turning a WriterOutputArgDto into the
 * WriterOutputArg it consumes.
 */
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Core.Outputs;

namespace Seltezo.MoleculeConverter.Core
{
    public interface IWriterFactory
    {
        IMoleculesWriter CreateWriter();
        WriterOutputArg CreateOutputArg(WriterOutputArgDto outputArgDto);
    }
}
