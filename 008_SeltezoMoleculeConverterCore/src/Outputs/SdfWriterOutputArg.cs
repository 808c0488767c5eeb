/*
 * Holds the SDF writer's settings and checks them before a file write. The default constructor
 * sets WriterType to "SDF" and leaves KnownProperties null, which sends SdfWriter down its
 * per-molecule property scan. The DTO constructor runs that default first and then copies the
 * DTO's values.
 */
using System;
using System.Collections.Generic;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Outputs;

namespace Seltezo.MoleculeConverter.Core.Outputs
{
    public class SdfWriterOutputArg : WriterOutputArg, ISdfWriterOutputArg, ISdfArg
    {
        public SdfWriterOutputArg()
        {
            WriterType = "SDF";
            SdfFilePath = String.Empty;
            ExtraCharactersToEscape = new List<Char>();
            KnownProperties = null;
        }

        public SdfWriterOutputArg(SdfWriterOutputArgDto sdfWriterOutputArgDto) : this()
        {
            SdfFilePath = sdfWriterOutputArgDto.SdfFilePath;
            ExtraCharactersToEscape = sdfWriterOutputArgDto.ExtraCharactersToEscape;
            FromSdf = sdfWriterOutputArgDto.FromSdf;
            UseV2000 = sdfWriterOutputArgDto.UseV2000;
            KnownProperties = sdfWriterOutputArgDto.KnownProperties;
        }

        public string SdfFilePath { get; set; }
        public List<char> ExtraCharactersToEscape { get; set; }
        public bool FromSdf { get; set; }
        /// <summary>
        /// False by default. SdfWriter passes its negation as the force-V3000 flag of getText, so
        /// V3000 blocks are written unless this is set.
        /// </summary>
        public bool UseV2000 { get; set; }

        /// <summary>
        /// Property names known to exist.
        /// When set, enables fast path in SdfWriter that skips per-molecule property scanning.
        /// </summary>
        public List<string> KnownProperties { get; set; }

        public override bool TryValidate(out Exception ex)
        {
            ex = null;

            if (WriterType != "SDF")
                ex = new WrongWriterTypeException("SDF");

            // Both checks run, and when both fail the missing-path error replaces the wrong-type
            // one.
            if (String.IsNullOrWhiteSpace(SdfFilePath))
                ex = new ArgumentException("No SDF output file path specified");

            return ex == null;

        }

    }
}
