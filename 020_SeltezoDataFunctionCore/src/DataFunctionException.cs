using System;

namespace Seltezo.DataFunctionCore
{
    /// <summary>
    /// An error of the data function connector, with a message meant for the user.
    /// </summary>
    public class DataFunctionException : Exception
    {
        public DataFunctionException(string p_message) : base(p_message)
        {
        }
    }

    /// <summary>
    /// The Pipeline Pilot server refused the login.
    /// </summary>
    public class LoginInvalidException : DataFunctionException
    {
        public LoginInvalidException(string p_message) : base(p_message)
        {
        }
    }
}
