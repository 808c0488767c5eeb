/*
 * Holds the settings IdeationSdfWriter reads: the target path, the V2000 flag, extra characters to
 * escape in field names, and whether computed properties are included. The default constructor
 * sets writer type "SDF", an empty path and empty lists. The DTO constructor overlays four values
 * from the DTO.
 */
using System;
using System.Collections.Generic;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Core.Outputs;
using log4net;

namespace Seltezo.Ideation.MoleculeConverter.Core
{
    public class IdeationSdfWriterOutputArg : IWriterOutputArg
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IdeationSdfWriterOutputArg));

        public IdeationSdfWriterOutputArg()
        {
            WriterType = "SDF";
            SdfFilePath = string.Empty;
            ExtraCharactersToEscape = new List<char>();
            KnownProperties = new List<string>();
        }

        public List<string> KnownProperties { get; set; }
        /// <summary>
        /// KnownProperties and WithComputedProperties are not taken from the DTO and keep their
        /// defaults of an empty list and false.
        /// </summary>
        public IdeationSdfWriterOutputArg(SdfWriterOutputArgDto sdfWriterOutputArgDto) : this()
        {
            SdfFilePath = sdfWriterOutputArgDto.SdfFilePath;
            ExtraCharactersToEscape = sdfWriterOutputArgDto.ExtraCharactersToEscape;
            FromSdf = sdfWriterOutputArgDto.FromSdf;
            UseV2000 = sdfWriterOutputArgDto.UseV2000;
        }

        public bool UseV2000 { get; set; }
        public bool FromSdf { get; set; }
        public List<char> ExtraCharactersToEscape { get; set; }
        public string SdfFilePath { get; set; }
        public string WriterType { get; set; }

        public bool WithComputedProperties{ get; set; }

        /// <summary>
        /// Both checks always run; if both fail, ex holds the path error because it is assigned
        /// last. The method returns true only when no error was set.
        /// </summary>
        public bool TryValidate(out Exception ex)
        {
            ex = null;
            if (WriterType != "SDF")
            {
                ex = new WrongWriterTypeException("SDF");
            }

            if (string.IsNullOrWhiteSpace(SdfFilePath))
            {
                ex = new ArgumentException("No SDF output file path specified");
            }

            return ex == null;
        }
    }
}
