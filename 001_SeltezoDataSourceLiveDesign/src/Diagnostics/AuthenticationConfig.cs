using System;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    /// <summary>
    /// Connection settings used to log in.
    /// </summary>
    public class AuthenticationConfig
    {
        /// <summary>
        /// Session Uri that can be used to log in to LiveDesign server
        /// </summary>
        public string LiveDesignSessionUri { get; set; }
    }
}
