/*
 * Arguments for the SBDF writer: the output path and four flags that choose structure columns,
 * checked by TryValidate against writer type and path.
 */
using Seltezo.MoleculeConverter.Common.Outputs;
using System;

namespace Seltezo.MoleculeConverter.Outputs
{
    public class SbdfWriterOutputArg : WriterOutputArg, ISbdfWriterOutputArg
    {
        public SbdfWriterOutputArg()
        {
            WriterType = "SBDF"; SbdfFilePath = string.Empty;
        }
        public override bool TryValidate(out Exception ex)
        {
            ex = null;
            if(WriterType != "SBDF")
            {
                ex = new WrongWriterTypeException("SBDF");
            }
            // Checked after the type, so when both checks fail the path error replaces the type
            // error.
            if(string.IsNullOrWhiteSpace(SbdfFilePath))
            {
                ex = new ArgumentException("No SBDF output file path specified");
            }
            return ex == null;
        }

        public string SbdfFilePath { get; set; }

        /// <summary>
        /// Each flag defaults to false; SbdfWriter adds the matching structure column only when the
        /// flag is true.
        /// </summary>
        public bool GenerateMolFile { get; set; }
        public bool GenerateSmiles { get; set; }
        public bool GenerateInChi { get; set; }
        public bool GeneratePng { get; set; }
    }
}
