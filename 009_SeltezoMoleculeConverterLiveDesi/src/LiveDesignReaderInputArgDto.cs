/*
 * Serializable reader argument that reuses the SDF reader arguments, labels its reader type as
 * LiveDesign and implements the LiveDesign reader settings.
 */
using System;
using System.Collections.Generic;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Utils;
using Seltezo.MoleculeConverter.LiveDesign.Common;

namespace Seltezo.MoleculeConverter.LiveDesign.Common
{
    [Serializable]
    public class LiveDesignReaderInputArgDto : SdfReaderInputArgDto, ILiveDesignReaderInputArg
    {
        public LiveDesignReaderInputArgDto() : base()
        {
            this.ReaderType = "LiveDesign";
            // Runs after base(), so it replaces any list the base constructor set with an empty
            // one.
            this.ExtraCharactersToEscape = new List<char>();
        }



    }
}
