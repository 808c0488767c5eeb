/*
 * Holds a reader type string as a serializable IReaderInputArg data object.
 */
namespace Seltezo.MoleculeConverter.Common.Inputs 
{
    [System.Serializable]
    public class ReaderInputArgDTO : IReaderInputArg
    {
        public string ReaderType { get; set; }

        public ReaderInputArgDTO() { }
    }
}
