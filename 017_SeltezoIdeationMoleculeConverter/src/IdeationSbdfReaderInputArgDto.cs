/*
 * Serializable input arguments extending the SBDF reader inputs; the constructor sets the reader
 * type string and adds an initially empty extra-escape character list.
 */
using System;
using System.Collections.Generic;

namespace Seltezo.Ideation.MoleculeConverter.Common;

[Serializable]
public class IdeationSbdfReaderInputArgDto : Seltezo.MoleculeConverter.Common.Inputs.SbdfReaderInputArgDto
{
    public IdeationSbdfReaderInputArgDto()
    {
        ReaderType = "IdeationSbDF";
        // Starts empty rather than null, though the public setter can still replace it, even with
        // null.
        ExtraCharactersToEscape = new List<char>();
    }

    public List<char> ExtraCharactersToEscape { get; set; }
}
