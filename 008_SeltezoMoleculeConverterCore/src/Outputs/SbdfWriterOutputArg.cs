/*
 * Holds the settings for SBDF output: the target path, which structure columns to generate, and
 * the excluded columns and escape characters. The DTO constructor first runs the default one,
 * which sets WriterType to "SBDF" with empty defaults, and then overwrites those values with the
 * DTO's.
 */
using System;
using System.Collections.Generic;
using Seltezo.MoleculeConverter.Common.Outputs;

namespace Seltezo.MoleculeConverter.Core.Outputs
{
    public class SbdfWriterOutputArg : WriterOutputArg, ISbdfWriterOutputArg
    {
        public SbdfWriterOutputArg()
        {
            WriterType = "SBDF";
            SbdfFilePath = string.Empty;
            ExtraCharactersToEscape = new List<char>();
        }

        public SbdfWriterOutputArg(SbdfWriterOutputArgDto sbdfWriterOutputArgDto) : this()
        {
            SbdfFilePath = sbdfWriterOutputArgDto.SbdfFilePath;
            // The DTO's lists are assigned by reference, so later changes to them show through
            // here.
            ExtraCharactersToEscape = sbdfWriterOutputArgDto.ExtraCharactersToEscape;
            GenerateMolFile = sbdfWriterOutputArgDto.GenerateMolFile;
            GenerateSmiles = sbdfWriterOutputArgDto.GenerateSmiles;
            GenerateInChi = sbdfWriterOutputArgDto.GenerateInChi;
            GeneratePng = sbdfWriterOutputArgDto.GeneratePng;
            ColumnsExcluded = sbdfWriterOutputArgDto.ColumnsExcluded;
            FromSdf = sbdfWriterOutputArgDto.FromSdf;
        }
        /// <summary>
        /// The initializer runs before either constructor body, which gives an empty list unless
        /// the DTO constructor replaces it.
        /// </summary>
        public List<String> ColumnsExcluded { get; set; } = new List<String>();
        public override bool TryValidate(out Exception ex)
        {
            ex = null;
            if (WriterType != "SBDF")
            {
                ex = new WrongWriterTypeException("SBDF");
            }

            // This check runs after the type check, so a blank path overwrites a wrong-type error
            // already in ex.
            if (String.IsNullOrWhiteSpace(SbdfFilePath))
            {
                ex = new ArgumentException("No SBDF output file path specified");
            }

            return ex == null;

        }
        public string SbdfFilePath { get; set; }
        public bool GenerateMolFile { get; set; }
        public bool GenerateSmiles { get; set; }
        public bool GenerateInChi { get; set; }
        public bool GeneratePng { get; set; }
        public bool FromSdf { get; set; }
        public List<char> ExtraCharactersToEscape { get; set; }
    }
}
