/*
 * Carries the outcome of a modification request: a success flag, a status string, an error message
 * and an object id. The parameterless constructor leaves every property unset for later
 * assignment. ModificationStatus lists the status string values.
 */
using System;

namespace Seltezo.DataFunction.DTO
{
    public class ModificationResponseStatusDTO
    {
        public ModificationResponseStatusDTO()
        {
        }
        /// <summary>
        /// ObjectId is not set here and stays null until assigned.
        /// </summary>
        public ModificationResponseStatusDTO(bool isOk, string modificationStatus, string errorMessage)
        {
            IsOk = isOk;
            this.ModificationStatus = modificationStatus;
            ErrorMessage = errorMessage;
        }

        public Boolean IsOk { get; set; }
        public string ModificationStatus { get; set; }
        public string ErrorMessage { get; set; }
        public string ObjectId { get; set; }
    }

    /// <summary>
    /// Fields are plain strings, so a status is matched by comparing string values.
    /// </summary>
    public static class ModificationStatus
    {
        public static readonly string SUCCESS = "SUCCESS";
        public static readonly string NOT_AUTHORIZED = "NOT_AUTHORIZED";
        public static readonly string PROTOCOL_NOT_FOUND_ON_PIPELINE_PILOT_SERVER = "PROTOCOL_NOT_FOUND_ON_PIPELINE_PILOT_SERVER";
        public static readonly string NO_CHANGE_IN_PROTOCOL_PATH = "NO_CHANGE_IN_PROTOCOL_PATH";
        public static readonly string ERROR = "ERROR";
    }

}
