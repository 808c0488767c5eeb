using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Seltezo.DataFunctionAutomationCore;
using Seltezo.DataFunctionCore;
using Seltezo.DataFunctionForms;
using Seltezo.DataFunctionPanel;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data.DataFunctions;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Preferences;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The data functions panel, the automation tasks and the library form against the workflow
    /// server stand-in, with 022 and 013 loaded in the host runner and the library folder holding
    /// "/Data Functions". The panel's page and tool sit behind the refused licence; the tests call
    /// the panel's routes and the form the way the page and the host reach them past that check.
    /// </summary>
    public sealed class DataFunctionPanelTests : WorkflowHostTest
    {
        public DataFunctionPanelTests()
            : base(typeof(DataFunctionsConnectorCustomPanelAddIn).Assembly, typeof(UserLoginTask).Assembly)
        {
            Directory.CreateDirectory(Path.Combine(m_folder, "Library", "Data Functions"));
        }

        private LibraryManager Library
        {
            get { return m_host.Application.GetService<LibraryManager>(); }
        }

        private DataFunctionsCustomPanelView SignedInPanel()
        {
            m_host.Execute("panel Seltezo.DataFunctions.DataFunctionsCustomPanel");
            var view = new DataFunctionsCustomPanelView(m_host.Application.Document.ActivePageReference.Panels.OfType<DataFunctionsCustomPanel>().Single());
            view.Read("authenticate", new JObject { ["serverUrl"] = m_server.Url, ["username"] = "alice", ["password"] = "alice-pw" }.ToString());
            return view;
        }

        private static string DataFunction(string protocol, string description)
        {
            return new JObject { ["title"] = "Echo", ["libraryPath"] = "/Data Functions", ["protocolPath"] = protocol, ["description"] = description, ["keywords"] = "demo; tables", ["allowCache"] = false }.ToString();
        }

        private DataFunctionDefinition Stored()
        {
            return DataFunctionDefinition.Load(Library.Search("type:datafunction").Single(), Library);
        }

        /// <summary>
        /// The page's create call stores a data function of the protocol in the host library,
        /// run by the workflow executor, and the list shows it.
        /// </summary>
        [Fact]
        public void PanelCreatesADataFunctionFromAProtocolAndListsIt()
        {
            DataFunctionsCustomPanelView view = SignedInPanel();

            Assert.True((bool)JObject.Parse(view.Read("createDataFunction", DataFunction(EchoTable, "echoes")))["isOk"]);

            DataFunctionDefinition stored = Stored();
            Assert.Equal(TypeIdentifierFactory.PipelinePilotExecutor.Name, stored.ServiceType.Name);
            Assert.Equal(EchoTable, stored.Settings["Path"]);
            Assert.Equal(new[] { "Source" }, stored.InputParameters.Select(p => p.Name));
            Assert.Equal(new[] { "OutputTable" }, stored.OutputParameters.Select(p => p.Name));
            JObject listed = (JObject)JArray.Parse(view.Read("getAllDataFunctions", "{}")).Single();
            Assert.Equal("/Data Functions/Echo", (string)listed["libraryPath"]);
            Assert.Equal("echoes", (string)listed["description"]);
        }

        /// <summary>
        /// The panel's page: the runner loads each add-in from its own folder, where the panel's view
        /// reads its page past the licence check (React/index.html beside its assembly).
        /// </summary>
        [Fact]
        public void RunnerLoadsThePanelBesideItsOwnPage()
        {
            string runner = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "Seltezo.Tests"), Path.Combine("stubs", "Spotfire", "Host"));
            string addIn = SpotfireHost.Program.DefaultAddIns(runner).Single(f => Path.GetFileName(f) == typeof(DataFunctionsCustomPanelView).Assembly.GetName().Name + ".dll");

            Assert.Contains("<title>Pipeline Pilot data functions</title>", File.ReadAllText(Path.Combine(Path.GetDirectoryName(addIn), "React", "index.html")));
        }

        [Fact]
        public void PanelEditsADataFunctionToAnotherProtocolAndDeletesIt()
        {
            DataFunctionsCustomPanelView view = SignedInPanel();
            view.Read("createDataFunction", DataFunction(EchoTable, "echoes"));
            string id = (string)JArray.Parse(view.Read("getAllDataFunctions", "{}"))[0]["id"];

            JObject edit = JObject.Parse(DataFunction("Protocols/Samples/Math/Sum Values", "sums"));
            edit["id"] = id;
            edit["libraryPath"] = "/Data Functions/Echo";
            Assert.True((bool)JObject.Parse(view.Read("editDataFunction", edit.ToString()))["isOk"]);
            JObject edited = (JObject)JArray.Parse(view.Read("getDataFunctionsByIds", new JArray(id).ToString())).Single();
            Assert.Equal("Protocols/Samples/Math/Sum Values", (string)edited["protocolPath"]);
            Assert.Equal(new[] { "demo", "tables" }, edited["keywords"].ToObject<string[]>());
            Assert.Equal(new[] { "Values" }, Stored().InputParameters.Select(p => p.Name));

            Assert.True((bool)JArray.Parse(view.Read("deleteDataFunctions", new JArray(new JObject { ["id"] = id, ["title"] = "Echo" }).ToString()))[0]["isOk"]);
            Assert.Empty(Library.Search("type:datafunction"));
            Assert.Equal("[]", view.Read("getAllDataFunctions", "{}"));
        }

        [Fact]
        public void AMissingProtocolIsRefusedAndNothingIsStored()
        {
            JObject result = JObject.Parse(SignedInPanel().Read("createDataFunction", DataFunction("Protocols/Samples/Gone", "")));

            Assert.Equal("Error while loading the protocol: Protocol 'Protocols/Samples/Gone' not found.", (string)result["errorMessage"]);
            Assert.Empty(Library.Search("type:datafunction"));
        }

        /// <summary>
        /// The user-login automation task, run by the host's task runner, stores a session for
        /// the data functions; a wrong password fails the task with the server's refusal.
        /// </summary>
        [Fact]
        public void UserLoginTaskStoresASessionAndFailsOnABadPassword()
        {
            m_host.Execute("task \"Pipeline Pilot User Login\" UserName=alice Password=wrong");
            m_host.Execute("task \"Pipeline Pilot User Login\" UserName=alice Password=alice-pw");

            string[] lines = m_output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith("task Pipeline Pilot User Login failed: Login to " + m_server.Url + " failed: Invalid user name or password", lines[0]);
            Assert.Equal("task Pipeline Pilot User Login succeeded", lines[1]);
            string session = m_host.Application.GetService<PreferenceManager>().GetPreference<DataFunctionConnectorPreference>().SessionID;
            Assert.Null(new PipelineClient().Login(m_server.Url, session));
        }

        /// <summary>
        /// Nothing opens LibraryView; followed through its code, Register new picks a protocol,
        /// takes the function's details and stores it in the library.
        /// </summary>
        [Fact]
        public void LibraryViewRegistersTheProtocolPicked()
        {
            var preference = m_host.Application.GetService<PreferenceManager>().GetPreference<DataFunctionConnectorPreference>();
            var context = new ModelContext(new PipelineClient(), m_host.Application, new DataFunctionConnectorPreference.Data(preference, m_host.Application));
            context.PipelineClient.Login(m_server.Url, "alice", "alice-pw");
            // The form's worker reports back through the context current when it starts. Under Mono
            // a Windows Forms context posts to the thread that first made one, which need not be
            // this test's thread, so the reports go to a context this thread pumps, as the host's UI
            // thread pumps its own.
            var previous = System.Threading.SynchronizationContext.Current;
            bool autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
            var reports = new PumpedContext();
            WindowsFormsSynchronizationContext.AutoInstall = false;
            System.Threading.SynchronizationContext.SetSynchronizationContext(reports);
            try
            {
                using (var form = new LibraryView(new LibraryModel(context)))
                using (var timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (sender, e) => AnswerDialog();
                    timer.Start();
                    form.Show();
                    var worker = (System.ComponentModel.BackgroundWorker)typeof(LibraryView).GetField("backgroundWorker1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    Action settle = () => { while (worker.IsBusy) { Application.DoEvents(); reports.Pump(); } };
                    settle();
                    typeof(LibraryView).GetMethod("registerNewButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                    settle();
                }
            }
            finally
            {
                WindowsFormsSynchronizationContext.AutoInstall = autoInstall;
                System.Threading.SynchronizationContext.SetSynchronizationContext(previous);
            }

            DataFunctionDefinition stored = Stored();
            Assert.Equal("Echo", stored.FunctionName);
            Assert.Equal(EchoTable, stored.Settings["Path"]);
        }

        /// <summary>
        /// Holds what is posted to it until the thread that pumps it runs it.
        /// </summary>
        private sealed class PumpedContext : System.Threading.SynchronizationContext
        {
            private readonly System.Collections.Concurrent.ConcurrentQueue<Action> m_posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();

            public override void Post(System.Threading.SendOrPostCallback callback, object state)
            {
                m_posted.Enqueue(() => callback(state));
            }

            public void Pump()
            {
                while (m_posted.TryDequeue(out Action posted))
                    posted();
            }
        }

        /// <summary>
        /// Picks the Echo Table protocol in the protocols view, names the function in the data
        /// function view, and confirms each.
        /// </summary>
        private static void AnswerDialog()
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f is PipelinePilotProtocolsView || f is DataFunctionView);
            if (dialog is PipelinePilotProtocolsView)
            {
                TreeView protocols = dialog.Controls.OfType<TreeView>().Single();
                protocols.SelectedNode = protocols.Nodes[0].Nodes[1];
            }
            else if (dialog != null)
            {
                dialog.Controls.OfType<TextBox>().Last().Text = "Echo";
            }
            ((Button)dialog?.AcceptButton)?.PerformClick();
        }
    }
}
