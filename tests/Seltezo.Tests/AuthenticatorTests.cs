using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// J3: the authenticator program against the workflow server stand-in, started on a free port
    /// with a copy of its sample data.
    /// </summary>
    public class AuthenticatorTests : IDisposable
    {
        private readonly string m_dataDir = Path.Combine(Path.GetTempPath(), "workflow-" + Guid.NewGuid().ToString("N"));
        private readonly WorkflowServer.Server m_server;
        private readonly string m_url;

        public AuthenticatorTests()
        {
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkflowSampleData");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                string target = m_dataDir + file.Substring(sample.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_url = "http://127.0.0.1:" + port;
            m_server = new WorkflowServer.Server(port, m_dataDir);
            m_server.Start();
        }

        public void Dispose()
        {
            m_server.Stop();
            Directory.Delete(m_dataDir, true);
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
            Assert.Equal("alice;LAB;Alice Martin;alice.martin@example.org", RunAuthenticator("-u", m_url, "-l", "alice", "-p", "alice-pw"));

            string sessionId = Path.GetFileName(Directory.GetFiles(Path.Combine(m_dataDir, "sessions")).Single());
            Assert.Equal("alice;LAB;Alice Martin;alice.martin@example.org", RunAuthenticator("-u", m_url, "-s", sessionId));
        }

        [Fact]
        public void WrongPasswordPrintsEmptyFields()
        {
            Assert.Equal(";;;", RunAuthenticator("-u", m_url, "-l", "alice", "-p", "wrong"));
        }
    }
}
