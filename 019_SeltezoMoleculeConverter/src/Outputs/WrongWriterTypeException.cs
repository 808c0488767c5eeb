/*
 * Raised by argument validation when WriterType differs from the expected label.
 */
using System;

namespace Seltezo.MoleculeConverter.Outputs
{
    public class WrongWriterTypeException: System.ApplicationException
    {
        public WrongWriterTypeException(string writerTypeLabel):base($"WriterType expected to be {writerTypeLabel}") {}
    }
}
