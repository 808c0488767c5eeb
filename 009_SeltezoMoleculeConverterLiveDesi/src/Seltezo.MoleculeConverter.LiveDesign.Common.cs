using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.LiveDesign.Common;
using System;
using System.Collections.Generic;

namespace Seltezo.MoleculeConverter.LiveDesign.Common
{
    /// <summary>
    /// This class contains the dto for a LiveDesign reader to be serialized
    /// </summary>
    [Serializable]
    public class LiveDesignReaderInputArgDto : SdfReaderInputArgDto, ILiveDesignReaderInputArg, ILiveDesignArg
    {
        public LiveDesignReaderInputArgDto()
        {
            // Fixed type name that identifies this reader as the LiveDesign variant.
            ReaderType = "LiveDesign";
            // Replaces whatever escape list the base class set with an empty one, so this reader
            // adds no extra characters to escape.
            ExtraCharactersToEscape = new List<char>() { };
        }
    }

    /// <summary>
    /// This class contains the dto for a LiveDesign writer to be serialized
    /// </summary>
    [Serializable]
    public class LiveDesignSbdfWriterOutputArgDto : SbdfWriterOutputArgDto, ILiveDesignSbdfWriterOutputArg, ILiveDesignArg
    {
        public LiveDesignSbdfWriterOutputArgDto()
        {
            WriterType = "LiveDesign";
            // Writer output from this platform always comes from SDF input, so the flag is fixed
            // here rather than left to callers.
            FromSdf = true;
        }
    }


}
