using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Represent a Manage column Request message
    /// </summary>
    public class ManageColumnRequest
    {
        /// <summary>
        /// The add operation label
        /// </summary>
        public static readonly string AddOperationLabel = "add";

        /// <summary>
        /// The remove operation label
        /// </summary>
        public static readonly string RemoveOperationLabel = "remove";

        /// <summary>
        /// The addable column path
        /// </summary>
        public static readonly string AddableColumnPath = "addable_columns";

        /// <summary>
        /// Create a new instance of the <see cref="ManageColumnRequest"/>
        /// </summary>
        public ManageColumnRequest() 
        {
            // Value starts empty so AddColumnId can append right away.
            this.Value = new List<string>();
        }

        /// <summary>
        /// The Operation of the message
        /// </summary>
        [JsonProperty("op")]
        public string Operation { get; set; }

        /// <summary>
        /// The path of the operation
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// The value of the operation
        /// </summary>
        [JsonProperty("value")]
        public List<string> Value { get; set; }

        /// <summary>
        /// Add a columnId.  Check if the column id is already there first. 
        /// </summary>
        /// <param name="columnId"></param>
        public void AddColumnId(int columnId) 
        {
            // Ids are stored as strings because Value is serialized as a list of strings.
            var strColumnId = columnId.ToString();
            // A duplicate id is skipped, so adding 5 twice leaves one "5". Contains is a linear
            // scan over Value.
            if (!this.Value.Contains(strColumnId)) 
            {
                this.Value.Add(strColumnId);
            }
        }
    }
}
