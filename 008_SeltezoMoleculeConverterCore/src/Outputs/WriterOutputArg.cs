/*
 * Base for writer argument objects. It carries the writer type label and the computed-property
 * flag, plus the exception thrown on a type mismatch.
 */
using System;
using Seltezo.MoleculeConverter.Common.Outputs;

namespace Seltezo.MoleculeConverter.Core.Outputs
{
    public class WriterOutputArg : IWriterOutputArg
    {
        public WriterOutputArg()
        {
            WriterType = string.Empty;
        }
        public string WriterType { get; set; }
        public bool WithComputedProperties { get; set; }

        /// <summary>
        /// Always fails with NotImplementedException, so each concrete argument type must override
        /// it.
        /// </summary>
        public virtual bool TryValidate(out Exception ex)
        {
            ex = new NotImplementedException("Method must be implemented in derived class");
            return false;
        }
    }

    public class WrongWriterTypeException : ApplicationException
    {
        public WrongWriterTypeException(string writerTypeLabel) : base($"WriterType expected to be {writerTypeLabel}")
        {

        }
    }
}
