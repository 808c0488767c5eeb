/*
 * Reports the outcome of a modification as JSON: a success flag, a status string, an error message
 * and the id of the affected object. The ModificationStatus class holds the status strings
 * SUCCESS, UNCHANGED, NOT_AUTHORIZED and ERROR as static readonly fields.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class ModificationResponseStatusDTO
    {
        /// <summary>
        /// The parameterless constructor lets Json.NET create the object before it fills the
        /// properties.
        /// </summary>
        public ModificationResponseStatusDTO()
        {
            
        }

        /// <summary>
        /// Leaves ObjectId null; it must be set separately.
        /// </summary>
        public ModificationResponseStatusDTO(bool isOk, string modificationStatus, string errorMessage)
        {
            IsOk = isOk;
            ModificationStatus = modificationStatus;
            ErrorMessage = errorMessage;
        }

        [JsonProperty("isOk")]
        public bool IsOk { get; set; }
        
        [JsonProperty("modificationStatus")]
        public string ModificationStatus { get; set; }
        
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
        
        [JsonProperty("objectId")]
        public string ObjectId { get; set; }
    }

    public static class ModificationStatus
    {
        public static readonly string SUCCESS = "SUCCESS";
        public static readonly string UNCHANGED = "UNCHANGED";
        public static readonly string NOT_AUTHORIZED = "NOT_AUTHORIZED";
        public static readonly string ERROR = "ERROR";
    }
}
