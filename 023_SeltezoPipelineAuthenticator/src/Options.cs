/*
 * Declares the command-line switches read by the CommandLine parser. A server URL is required,
 * plus either a session id or a login with password to authenticate.
 */
using CommandLine;

namespace Seltezo.Pipeline.Authenticator {
    public class Options {
        [Option('u', "url", Required = true, HelpText = "Specify the pipeline pilot server url")]
        public string PipelinePilotServerUrl { get; set; }

        /// <summary>
        /// When non-blank, this is used instead of login and password, even if those are also
        /// supplied.
        /// </summary>
        [Option('s', "sessionid", Required = false, HelpText = "Specify the session id to use to authenticate to pipeline pilot" )]
        public string SessionId { get; set; }
        
        [Option('l', "login", Required = false, HelpText = "Specify the login if no session id is specified")]
        public string Login { get; set; }
        
        [Option('p', "password", Required = false, HelpText = "Specify the password to use if no session id is specified and a login is specified")]
        public string Password { get; set; }
    }
}
