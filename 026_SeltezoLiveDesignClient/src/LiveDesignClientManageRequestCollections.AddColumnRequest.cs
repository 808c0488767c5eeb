/*
 * Preset add-column request: the constructor fills Operation and Path from ManageColumnRequest's
 * add label and addable-column path, so callers set only the remaining fields.
 */
using Newtonsoft.Json;
using Seltezo.LiveDesign.Client.LiveDesignColumn;

namespace Seltezo.LiveDesign.Client
{
    public class AddColumnRequest : ManageColumnRequest
    {
        public AddColumnRequest()
        {
            Operation = ManageColumnRequest.AddOperationLabel;
            Path = ManageColumnRequest.AddableColumnPath;
        }
    }
}
