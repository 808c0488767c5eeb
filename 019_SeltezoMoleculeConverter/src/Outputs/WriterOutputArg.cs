/*
 * Base argument type holding WriterType; its TryValidate always fails with
 * NotImplementedException, so each concrete argument type must override it.
 */
using Seltezo.MoleculeConverter.Common.Outputs;
using System;

namespace Seltezo.MoleculeConverter.Outputs
{
    public class WriterOutputArg : IWriterOutputArg
    {
        public WriterOutputArg()
        {
            WriterType = string.Empty;
        }

        public string WriterType { get; set; }

        public virtual bool TryValidate(out Exception ex)
        {
            ex = new NotImplementedException("Method must be implemented in derived class");
            return false;
        }
    }
}
