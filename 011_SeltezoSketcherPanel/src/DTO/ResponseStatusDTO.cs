/*
 * Carries the outcome of an operation as a success flag, a status code and a message. The status
 * codes are the string constants in ResponseStatus.
 */
namespace Seltezo.Sketcher.Panel.DTO
{
    public class ResponseStatusDTO
    {

        public bool IsOk { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }

        public ResponseStatusDTO()
        {

        }

        public ResponseStatusDTO(bool isOk, string status, string message)
        {
            IsOk = isOk;
            Status = status;
            Message = message;
        }

        /// <summary>
        /// Message is left untouched, so any earlier message stays alongside the success status.
        /// </summary>
        public void SetStatusSuccess()
        {
            IsOk = true;
            Status = ResponseStatus.SUCCESS;
        }
    }

    public static class ResponseStatus
    {
        public static readonly string SUCCESS = "SUCCESS";
        public static readonly string ALREADY_EXISTS = "ALREADY_EXISTS";
        public static readonly string NOT_AUTHORIZED = "NOT_AUTHORIZED";
        public static readonly string ERROR = "ERROR";
    }
}
