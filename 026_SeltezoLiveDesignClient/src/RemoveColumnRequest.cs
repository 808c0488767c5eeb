using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Represent a Remove column Request message
    /// </summary>
    public class RemoveColumnRequest : ManageColumnRequest
    {
        /// <summary>
        /// Create a new instance of the <see cref="RemoveColumnRequest"/>
        /// </summary>
        public RemoveColumnRequest() 
        {
            //Use that constructor to make clear the operation type that is built 
            this.Operation = RemoveOperationLabel;
            // Preset so a remove request only needs column ids added through AddColumnId before it
            // is sent.
            this.Path = AddableColumnPath;
        }
    }
}
