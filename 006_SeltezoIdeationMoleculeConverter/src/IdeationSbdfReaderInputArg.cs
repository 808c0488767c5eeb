/*
 * Holds the reader's settings: the SBDF path, the molecule column name and the characters to
 * escape. The escape list is never null after construction, because the DTO's list is copied only
 * when it is set and an empty list is kept otherwise.
 */
using System.Collections.Generic;
using Seltezo.Ideation.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Core.Inputs;

namespace Seltezo.Ideation.MoleculeConverter.Core
{
    public class IdeationSbdfReaderInputArg : SbdfReaderInputArg
    {
        public IdeationSbdfReaderInputArg()
        {
            // Tag that identifies this reader's argument type, for example in the JSON written by
            // CreateArgFile.
            ReaderType = "IdeationSBDF";
            ExtraCharactersToEscape = new List<char>();
        }

        public IdeationSbdfReaderInputArg(IdeationSbdfReaderInputArgDto dto) : this()
        {
            SbdfFilePath = dto.SbdfFilePath;
            MoleculeColumnName = dto.MoleculeColumnName;
            if (dto.ExtraCharactersToEscape != null)
            {
                ExtraCharactersToEscape = dto.ExtraCharactersToEscape;
            }
        }

        public List<char> ExtraCharactersToEscape { get; set; }
    }
}
