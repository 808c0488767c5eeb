/*
 * Serializable reader input arguments that carry the path of an SDF file.
 */
using System;

namespace Seltezo.MoleculeConverter.Common.Inputs
{
    [Serializable]
    public class SdfReaderInputArgDTO : ReaderInputArgDTO, ISdfReaderInputArg
    {
        public SdfReaderInputArgDTO()
        {
            // Each new instance starts out tagged with reader type SDF.
            ReaderType = "SDF";
        }

        public string SdfFilePath { get; set; }
    }
}
