/*
 * Writes a preferences file into a fresh temporary folder that points the data function's server
 * root at the server fixture's address, then starts the host runner with the subclass's add-ins on
 * that file. Dispose stops the host, then the server, then deletes the folder.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SpotfireHost;

namespace Seltezo.Tests
{
    /// <summary>
    /// The host runner with the given add-ins, its data function preferences pointing at the
    /// workflow server stand-in. What the host prints goes to m_output.
    /// </summary>
    public abstract class WorkflowHostTest : IDisposable
    {
        protected const string EchoTable = "Protocols/Samples/Echo Table";
        protected readonly WorkflowServerFixture m_server = new WorkflowServerFixture();
        /// <summary>
        /// A new GUID per test instance keeps each test's preferences and library apart.
        /// </summary>
        protected readonly string m_folder = Path.Combine(Path.GetTempPath(), "workflowhost-" + Guid.NewGuid().ToString("N"));
        protected readonly StringWriter m_output = new StringWriter();
        protected readonly HostRunner m_host;

        protected WorkflowHostTest(params Assembly[] addIns)
        {
            Directory.CreateDirectory(m_folder);
            string preferences = Path.Combine(m_folder, "preferences.json");
            File.WriteAllText(preferences, new JObject { ["SeltezoPipelinePilotDataFunction/Configuration"] = new JObject { ["ServerRoot"] = m_server.Url } }.ToString());
            m_host = new HostRunner(addIns, preferences, Path.Combine(m_folder, "Library"), 0, m_output);
        }

        public void Dispose()
        {
            // The host goes first, so it is stopped before the server it points at and the folder
            // holding its preferences are removed.
            m_host.Dispose();
            m_server.Dispose();
            Directory.Delete(m_folder, true);
        }
    }
}
