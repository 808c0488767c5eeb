/*
 * Connects to the server given by the parsed options and reads four attributes from its session.
 * It prints them as one semicolon-joined line. Any exception during connection is swallowed, so a
 * line is printed even when authentication fails.
 */
using CommandLine;

namespace Seltezo.Pipeline.Authenticator {
    class Program {
        static void Main(string[] args) {
            Parser.Default.ParseArguments<Options>(args)
                .WithParsed<Options>(o =>
                {
                    com.scitegic.proxy.PipelinePilotServer server = null;
                    AuthenticationInfo auth = new AuthenticationInfo();
                    
                    try {
                        // Login and password are tried only when no session id is given and both
                        // are non-blank; otherwise server stays null.
                        if(!string.IsNullOrWhiteSpace(o.SessionId))
                            server = new com.scitegic.proxy.PipelinePilotServer(o.PipelinePilotServerUrl, o.SessionId);
                        else if(!string.IsNullOrWhiteSpace(o.Login) && !string.IsNullOrWhiteSpace(o.Password))
                            server = new com.scitegic.proxy.PipelinePilotServer(o.PipelinePilotServerUrl, o.Login, o.Password);
                    }
                    catch {
                    }
                    
                    // Without a connection every field stays null, so the output is just ";;;".
                    if(server != null) {
                        var session = server.Session;
                        auth.Domain = session.GetAttribute("domain");
                        auth.Username = session.GetAttribute("username");
                        auth.UserLabel = session.GetAttribute("userlabel");
                        auth.Email = session.GetAttribute("email");
                    }
                    
                    System.Console.WriteLine(auth.ToString());
                });
        }
    }
}
