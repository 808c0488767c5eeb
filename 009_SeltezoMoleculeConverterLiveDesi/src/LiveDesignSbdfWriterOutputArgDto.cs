/*
 * Serializable SBDF writer argument labelled as LiveDesign output, with FromSdf set to true after
 * the base constructor runs, overriding any base value.
 */
using System;
using Seltezo.MoleculeConverter.Common.Outputs;

namespace Seltezo.MoleculeConverter.LiveDesign.Common
{
    [Serializable]
    public class LiveDesignSbdfWriterOutputArgDto : SbdfWriterOutputArgDto, ILiveDesignSbdfWriterOutputArg
    {


        public LiveDesignSbdfWriterOutputArgDto() : base()
        {
            this.WriterType = "LiveDesign";
            this.FromSdf = true;
        }
    }
}
