using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The authenticator program against the workflow server stand-in, started on a free port
    /// with a copy of its sample data.
    /// </summary>
    public class AuthenticatorTests : IDisposable
    {
        private readonly WorkflowServerFixture m_server = new WorkflowServerFixture();

        public void Dispose()
        {
            m_server.Dispose();
        }

        /// <summary>
        /// Runs the program in its own process, as it is run from the command line, and returns what it printed.
        /// </summary>
        private static string RunAuthenticator(params string[] args)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Seltezo.Pipeline.Authenticator.exe") + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        [Fact]
        public void LoginAndThenItsSessionIdPrintTheUserAttributes()
        {
            Assert.Equal("alice;LAB;Alice Martin;alice.martin@example.org", RunAuthenticator("-u", m_server.Url, "-l", "alice", "-p", "alice-pw"));

            string sessionId = Path.GetFileName(Directory.GetFiles(Path.Combine(m_server.DataDir, "sessions")).Single());
            Assert.Equal("alice;LAB;Alice Martin;alice.martin@example.org", RunAuthenticator("-u", m_server.Url, "-s", sessionId));
        }

        [Fact]
        public void WrongPasswordPrintsEmptyFields()
        {
            Assert.Equal(";;;", RunAuthenticator("-u", m_server.Url, "-l", "alice", "-p", "wrong"));
        }
    }
}
