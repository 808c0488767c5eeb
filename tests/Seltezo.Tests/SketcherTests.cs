/*
 * Tests the sketcher panel over HTTP. The constructor runs the host's Sketcher tool, which opens
 * the panel, and then starts serving. Call posts JSON arguments to the panel URL as kind/method,
 * the way the panel's page does. A saved sketch lands in a document property, so the tests check
 * both the read call and the document's data properties. One test builds a panel through its
 * serialization constructor, and one fetches the page while the licence is refused.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json.Linq;
using Seltezo.Sketcher.Panel;
using Spotfire.Dxp.Data;
using SpotfireHost;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The sketcher add-in as the host runner joins it: its tool opens the panel, whose view
    /// is then served on 127.0.0.1 and called the way its page calls it.
    /// </summary>
    public sealed class SketcherTests : IDisposable
    {
        private const string MoleculeProperty = "SeltezoSketcherMolecule";
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "sketcher-" + Guid.NewGuid().ToString("N"));
        private readonly HostRunner m_host;
        /// <summary>
        /// UTF-8 keeps the molfile text unchanged through the upload and the reply.
        /// </summary>
        private readonly WebClient m_client = new WebClient { Encoding = Encoding.UTF8 };

        public SketcherTests()
        {
            m_host = new HostRunner(new[] { typeof(CustomAddIn).Assembly }, Path.Combine(m_folder, "preferences.json"),
                Path.Combine(m_folder, "Library"), 0, TextWriter.Null);
            // The tool puts the panel on the page, and Serve then exposes it under BaseUrl.
            m_host.Execute("tool Sketcher");
            m_host.Serve();
        }

        private string PanelUrl
        {
            // The panel is reached under the base URL by its type name.
            get { return m_host.BaseUrl + "Seltezo.Sketcher.SketcherCustomPanel/"; }
        }

        private string Call(string kind, string method, JObject args)
        {
            // kind is "read" or "modify" and method is the panel call. The body holds the JSON
            // arguments.
            return m_client.UploadString(PanelUrl + kind + "/" + method, args.ToString());
        }

        private static JObject Sketch(string sketch, string docPropToUse)
        {
            // The saveSketch arguments are the molfile text and the name of the document property
            // to write.
            return new JObject { ["sketchToSave"] = new JObject { ["sketch"] = sketch, ["docPropToUse"] = docPropToUse } };
        }

        [Fact]
        public void SaveSketchWritesTheMolfileThatGetDocPropertyReadsBack()
        {
            // This is a one-atom V2000 molfile, and the exact string, line breaks included, must
            // come back.
            string molfile = "\n  sketch\n\n  1  0  0  0  0  0            999 V2000\n    0.0000    0.0000    0.0000 C   0  0  0\nM  END\n";

            // Saving to an unknown property fails, as the next test shows, so this property
            // already exists in the document.
            Call("modify", "saveSketch", Sketch(molfile, MoleculeProperty));

            JObject read = JObject.Parse(Call("read", "getDocProperty", new JObject { ["name"] = MoleculeProperty }));
            Assert.Equal(molfile, (string)read["value"]);
            Assert.Equal(molfile, m_host.Application.Document.Data.Properties.GetProperty(DataPropertyClass.Document, MoleculeProperty).Value);
        }

        [Fact]
        public void SaveSketchToAnUnknownPropertyFailsAndCreatesNone()
        {
            // The failure comes back as a status object, with isOk set to false and status set to
            // "ERROR", rather than as an HTTP error.
            JObject status = JObject.Parse(Call("read", "saveSketch", Sketch("M  END", "NoSuchProperty")));

            Assert.False((bool)status["isOk"]);
            Assert.Equal("ERROR", (string)status["status"]);
            // A failed save must not create the property as a side effect.
            Assert.False(m_host.Application.Document.Data.Properties.ContainsProperty(DataPropertyClass.Document, "NoSuchProperty"));
        }

        /// <summary>
        /// A panel restored from a saved analysis answers a failed call without a status, as a new
        /// panel does.
        /// </summary>
        [Fact]
        public void RestoredPanelAnswersAFailedCall()
        {
            // The non-public serialization constructor is invoked with an empty SerializationInfo,
            // so the panel is built the way a restore builds it.
            var panel = (SketcherCustomPanel)typeof(SketcherCustomPanel).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null)
                .Invoke(new object[] { new SerializationInfo(typeof(SketcherCustomPanel), new FormatterConverter()), new StreamingContext() });
            m_host.Application.Document.ActivePageReference.Panels.AddItem(panel);

            // Malformed JSON makes CreateDocProp return null rather than throw.
            Assert.Null(panel.CreateDocProp("{"));
        }

        [Fact]
        public void PageIsTheLicencePageWhileTheLicenceIsRefused()
        {
            // No licence status is set up here, so the served page is the licence page instead of
            // the sketcher.
            string page = m_client.DownloadString(PanelUrl);

            Assert.Contains("<h1>License Expiration</h1>", page);
        }

        public void Dispose()
        {
            m_client.Dispose();
            m_host.Dispose();
            // The test never creates m_folder itself, so the delete is guarded.
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
        }
    }
}
