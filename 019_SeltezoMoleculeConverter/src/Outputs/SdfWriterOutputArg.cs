/*
 * Arguments for the SDF writer: the output path plus WriterType "SDF", both checked by
 * TryValidate.
 */
using Seltezo.MoleculeConverter.Common.Outputs;
using System;

namespace Seltezo.MoleculeConverter.Outputs
{
    public class SdfWriterOutputArg : WriterOutputArg, ISdfWriterOutputArg
    {
        public SdfWriterOutputArg()
        {
            WriterType = "SDF";
            SdfFilePath = string.Empty;
        }

        public string SdfFilePath { get; set; }

        public override bool TryValidate(out Exception ex)
        {
            ex = null;
            if(WriterType != "SDF")
            {
                ex = new WrongWriterTypeException("SDF");
            }
            // Checked after the type, so when both checks fail the path error is the one returned.
            if(string.IsNullOrWhiteSpace(SdfFilePath))
            {
                ex = new ArgumentException("No SDF output file path specified");
            }
            return ex == null;
        }
    }
}
