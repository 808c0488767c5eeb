/*
 * Copies the sample data beside the test assembly into a new temp folder, then starts the workflow
 * server on a free local port over that copy. Url and DataDir expose the server's address and
 * folder to tests, and Dispose stops the server before deleting the copy.
 */
using System;
using System.IO;

namespace Seltezo.Tests
{
    /// <summary>
    /// The workflow server stand-in on a free 127.0.0.1 port, over a copy of its sample data.
    /// </summary>
    public sealed class WorkflowServerFixture : IDisposable
    {
        private readonly WorkflowServer.Server m_server;

        public WorkflowServerFixture()
        {
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkflowSampleData");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // The substring keeps its leading separator, so sample\a\b.csv becomes
                // DataDir\a\b.csv.
                string target = DataDir + file.Substring(sample.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            int port = LiveDesignClientTests.FreePort();
            Url = "http://127.0.0.1:" + port;
            m_server = new WorkflowServer.Server(port, DataDir);
            m_server.Start();
        }

        /// <summary>
        /// This initializer runs before the constructor body, so DataDir is already set when the
        /// copy loop uses it.
        /// </summary>
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "workflow-" + Guid.NewGuid().ToString("N"));

        public string Url { get; }

        public void Dispose()
        {
            m_server.Stop();
            Directory.Delete(DataDir, true);
        }
    }
}
