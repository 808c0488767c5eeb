// Stands in for the host program: loads add-ins, calls their Register* methods, raises the
// application events, runs commands and serves panel views on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Tools;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.License;
using Spotfire.Dxp.Framework.Preferences;

namespace SpotfireHost
{
    public sealed partial class HostRunner : IDisposable
    {
        private readonly ExtensionRegistry m_registry = new ExtensionRegistry();
        private readonly TextWriter m_out;
        private readonly int m_port;
        private readonly Dictionary<CustomPanel, CustomPanelView> m_views = new Dictionary<CustomPanel, CustomPanelView>();
        private HttpListener m_listener;

        public HostRunner(IEnumerable<Assembly> assemblies, string preferencesFile, string libraryFolder, int port, TextWriter output)
        {
            m_out = output;
            m_port = port;
            List<AddIn> addIns = new List<AddIn>();
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type type in LoadableTypes(assembly))
                {
                    if (typeof(AddIn).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        AddIn addIn = (AddIn)Activator.CreateInstance(type);
                        addIn.Register(m_registry);
                        (addIn as Spotfire.Dxp.Automation.Extension.RegisterTasksAddIn)?.RegisterTasks(m_registry.Tasks);
                        addIns.Add(addIn);
                    }
                }
            }
            Application = new AnalysisApplication(m_registry, preferencesFile, libraryFolder);
            Application.GetService<Spotfire.Dxp.Framework.ApplicationModel.PromptService>().WebPort = port;
            foreach (AddIn addIn in addIns)
                addIn.RaiseAnalysisServicesRegistered(new ServiceProvider(Application));
            foreach (CustomApplicationEventHandler handler in m_registry.ApplicationEventHandlers.Handlers)
                handler.RaiseApplicationInstanceCreated(Application);
        }

        public AnalysisApplication Application { get; }

        /// <summary>
        /// http://127.0.0.1:port/ once Serve has run.
        /// </summary>
        public string BaseUrl { get; private set; }

        public void Execute(string line)
        {
            string[] words = Words(line);
            if (words.Length == 0)
                return;
            try
            {
                // Spotfire is driven from its menus and dialogs; this runner takes one text
                // command per line instead, and any exception a command throws is printed as an
                // error line rather than ending the run.
                switch (words[0])
                {
                    case "list": List(); break;
                    case "tool": RunTool(words); break;
                    case "panel": AddPanel(words[1]); break;
                    case "property": Property(words[1], words.Length > 2 ? Rest(words, 2) : null); break;
                    case "open": Open(words[1]); break;
                    case "pref": Pref(words[1], words[2], Rest(words, 3)); break;
                    case "serve": Serve(); break;
                    case "open-data": OpenData(words[1], words.Length > 2 ? words[2] : null); break;
                    case "table": PrintTable(words[1]); break;
                    case "render": Render(words[1], words[2], words[3], words[4]); break;
                    case "renderer-settings": EditRendererSettings(words[1]); break;
                    case "task": RunTask(words); break;
                    case "add-data": AddData(words[1], words.Length > 2 ? words[2] : null); break;
                    default: m_out.WriteLine("unknown command: " + words[0]); break;
                }
            }
            catch (Exception ex)
            {
                m_out.WriteLine("error: " + (ex.InnerException ?? ex).Message);
            }
        }

        private static string Rest(string[] words, int from)
        {
            return string.Join(" ", words.Skip(from));
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        private void List()
        {
            foreach (ITool tool in m_registry.Tools.Tools)
                m_out.WriteLine("tool: " + tool.MenuText + " (on " + tool.ContextType.Name + (tool.LicensedFunction == null ? "" : ", licensed function " + tool.LicensedFunction.Feature) + ")");
            foreach (IPanelFactory factory in m_registry.Panels.Factories)
                m_out.WriteLine("panel: " + factory.TypeIdentifier.Name + " \"" + factory.TypeIdentifier.DisplayName + "\"");
            foreach (KeyValuePair<Tuple<Type, Type>, Type> view in m_registry.Views.Views)
                m_out.WriteLine("view: " + view.Value.FullName + " (" + view.Key.Item1.Name + " of " + view.Key.Item2.Name + ")");
            PreferenceManager preferences = Application.GetService<PreferenceManager>();
            foreach (Type type in m_registry.Preferences.Types)
            {
                CustomPreference preference = preferences.GetPreference(type);
                m_out.WriteLine("preference: " + preference.Category + " " + preference.SubCategory + ": "
                    + string.Join(", ", preference.Properties.Select(p => p.Name + "=" + p.ObjectValue)));
            }
            foreach (CustomApplicationEventHandler handler in m_registry.ApplicationEventHandlers.Handlers)
                m_out.WriteLine("event handler: " + handler.GetType().FullName);
            foreach (string executor in m_registry.DataFunctionExecutors.Executors.Keys)
                m_out.WriteLine("data function executor: " + executor);
            foreach (IColumnMethod method in m_registry.ColumnMethods.Methods)
                m_out.WriteLine("column method: " + method.Name + " (" + method.ArgumentTypes.Count + " arguments" + (method.LicensedFunction == null ? "" : ", licensed function " + method.LicensedFunction.Feature) + ")");
            foreach (IValueRendererFactory factory in m_registry.ValueRenderers.Factories)
                m_out.WriteLine("value renderer: " + factory.TypeIdentifier.Name + " \"" + factory.TypeIdentifier.DisplayName + "\"");
            foreach (Spotfire.Dxp.Automation.Framework.Task task in m_registry.Tasks.Tasks)
                m_out.WriteLine("automation task: " + task.Title);
        }

        /// <summary>
        /// tool NAME, or tool "NAME" TABLE COLUMN ROW for a cell tool; each prompt the tool yields is
        /// shown with its registered view before the tool goes on.
        /// </summary>
        private void RunTool(string[] words)
        {
            string name = Rest(words, 1);
            ITool tool = m_registry.Tools.Tools.FirstOrDefault(t => t.MenuText == name);
            if (tool == null && words.Length == 5)
            {
                name = words[1];
                tool = m_registry.Tools.Tools.FirstOrDefault(t => t.MenuText == name);
            }
            if (tool == null)
            {
                m_out.WriteLine("no tool " + name);
                return;
            }
            if (!Application.GetService<LicenseManager>().IsGranted(tool.LicensedFunction))
            {
                m_out.WriteLine("tool " + name + " refused: licensed function " + tool.LicensedFunction.Feature + " is not granted");
                return;
            }
            object context = Application;
            if (tool.ContextType == typeof(TablePlotCellContext) && words.Length == 5)
                context = CellContext(words[2], words[3], int.Parse(words[4]));
            if (tool.ContextType != context?.GetType())
            {
                m_out.WriteLine("tool " + name + " runs on " + tool.ContextType.Name + (tool.ContextType == typeof(TablePlotCellContext) ? ": give its cell as TABLE COLUMN ROW" : ", which this runner does not give"));
                return;
            }
            try
            {
                foreach (object prompt in tool.Run(context))
                {
                    m_out.WriteLine("prompt: " + prompt.GetType().FullName);
                    Application.GetService<PromptService>().Prompt(prompt);
                }
            }
            catch (PromptCanceledException ex)
            {
                m_out.WriteLine(ex.Message);
                return;
            }
            m_out.WriteLine("tool " + name + " done");
        }

        private void AddPanel(string typeId)
        {
            IPanelFactory factory = m_registry.Panels.Factories.FirstOrDefault(f => f.TypeIdentifier.Name == typeId);
            if (factory == null)
            {
                m_out.WriteLine("no panel " + typeId);
                return;
            }
            if (Application.Document == null)
                Application.OpenNew();
            PanelCollection panels = Application.Document.ActivePageReference.Panels;
            CustomPanel panel = panels.FirstOrDefault(p => p.GetType() == factory.PanelType) ?? panels.AddNew(factory);
            panel.Visible = true;
            m_out.WriteLine("panel " + typeId + (BaseUrl == null ? "" : " at " + BaseUrl + typeId + "/"));
        }

        /// <summary>
        /// Opens the library analysis at PATH; its panels' types, visibility and stand-ins are listed.
        /// </summary>
        private void Open(string path)
        {
            Spotfire.Dxp.Framework.Library.LibraryItem item;
            if (!Application.GetService<Spotfire.Dxp.Framework.Library.LibraryManager>().TryGetItem(path, Spotfire.Dxp.Framework.Library.LibraryItemType.Analysis, out item))
            {
                m_out.WriteLine("no analysis " + path);
                return;
            }
            Application.Open(item, new DocumentOpenSettings());
            foreach (Page page in Application.Document.Pages)
            {
                foreach (CustomPanel panel in page.Panels)
                    m_out.WriteLine("page " + page.Title + ": " + (panel is PanelStandIn standIn ? "stand-in for " + standIn.MissingExtensionName : panel.TypeId.Name) + (panel.Visible ? ", shown" : ", hidden"));
            }
        }

        private void Property(string name, string value)
        {
            if (Application.Document == null)
            {
                m_out.WriteLine("no document");
                return;
            }
            DataPropertyRegistry properties = Application.Document.Data.Properties;
            DataProperty property;
            if (value != null)
            {
                if (properties.TryGetProperty(DataPropertyClass.Document, name, out property))
                    property.Value = value;
                else
                    properties.AddProperty(DataPropertyClass.Document, DataProperty.CreateCustomPrototype(name, value, DataType.String, DataProperty.DefaultAttributes));
            }
            m_out.WriteLine(properties.TryGetProperty(DataPropertyClass.Document, name, out property) ? name + " = " + property.Value : name + " is not a document property");
        }

        private void Pref(string category, string name, string value)
        {
            PreferenceManager preferences = Application.GetService<PreferenceManager>();
            foreach (Type type in m_registry.Preferences.Types)
            {
                CustomPreference preference = preferences.GetPreference(type);
                PreferenceProperty property = preference.Properties.FirstOrDefault(p => p.Name == name);
                if (preference.Category == category && property != null)
                {
                    property.ObjectValue = new JValue(value).ToObject(property.ValueType);
                    preference.Save();
                    m_out.WriteLine(category + " " + name + " = " + property.ObjectValue);
                    return;
                }
            }
            m_out.WriteLine("no preference " + category + " " + name);
        }

        /// <summary>
        /// Serves each panel on the active page at BaseUrl + type id + "/": GET for its resources,
        /// POST ".../read/METHOD" and ".../modify/METHOD" with the arguments as the body, GET
        /// ".../events" for the client events raised since the last fetch ([{name, argument}]).
        /// </summary>
        public void Serve()
        {
            // Spotfire shows a panel's view inside its own client; this runner instead serves
            // every view over plain HTTP on the loopback address, with one listener and one
            // background thread for all panels, so requests are handled one at a time.
            if (m_listener != null)
                return;
            int port = m_port == 0 ? Spotfire.Dxp.Framework.ApplicationModel.PromptService.FreePort() : m_port;
            BaseUrl = "http://127.0.0.1:" + port + "/";
            Application.GetService<Spotfire.Dxp.Framework.ApplicationModel.ConnectivityService>().ServerPublicUri = new Uri(BaseUrl);
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(BaseUrl);
            m_listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            m_out.WriteLine("serving on " + BaseUrl);
            foreach (CustomPanel panel in Application.Document?.ActivePageReference.Panels.Where(p => !(p is PanelStandIn)) ?? Enumerable.Empty<CustomPanel>())
                m_out.WriteLine("panel at " + BaseUrl + m_registry.Panels.Factories.First(f => f.PanelType == panel.GetType()).TypeIdentifier.Name + "/");
        }

        private void Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            string contentType = "application/json";
            byte[] body;
            try
            {
                string[] parts = context.Request.Url.AbsolutePath.TrimStart('/').Split(new[] { '/' }, 2);
                string rest = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
                CustomPanelView view = ViewFor(Uri.UnescapeDataString(parts[0]));
                string[] call = rest.Split('/');
                if (view == null)
                {
                    status = 404;
                    body = Encoding.UTF8.GetBytes("no panel " + parts[0] + " on the active page");
                }
                else if (context.Request.HttpMethod == "POST" && call.Length == 2 && (call[0] == "read" || call[0] == "modify"))
                {
                    string args = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string result = null;
                    if (call[0] == "read")
                        result = view.Read(call[1], args);
                    else
                        view.Modify(call[1], args);
                    body = Encoding.UTF8.GetBytes(result ?? "");
                }
                else if (rest == "events")
                {
                    JArray events = new JArray();
                    Tuple<string, string> clientEvent;
                    while (view.ClientEvents.TryDequeue(out clientEvent))
                        events.Add(new JObject { ["name"] = clientEvent.Item1, ["argument"] = clientEvent.Item2 });
                    body = Encoding.UTF8.GetBytes(events.ToString());
                }
                else
                {
                    HttpContent content = view.GetResource(rest, context.Request.QueryString);
                    contentType = content.ContentType;
                    body = content.Content;
                }
            }
            catch (Exception ex)
            {
                status = 500;
                body = Encoding.UTF8.GetBytes(ex.Message);
            }
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                m_out.WriteLine("reply not sent: " + ex.Message);
            }
        }

        private CustomPanelView ViewFor(string typeId)
        {
            IPanelFactory factory = m_registry.Panels.Factories.FirstOrDefault(f => f.TypeIdentifier.Name == typeId);
            CustomPanel panel = factory == null ? null : Application.Document?.ActivePageReference.Panels.FirstOrDefault(p => p.GetType() == factory.PanelType);
            if (panel == null)
                return null;
            lock (m_views)
            {
                CustomPanelView view;
                if (!m_views.TryGetValue(panel, out view))
                {
                    Type viewType = m_registry.Views.Views[Tuple.Create(typeof(CustomPanelView), panel.GetType())];
                    m_views[panel] = view = (CustomPanelView)Activator.CreateInstance(viewType, panel);
                }
                return view;
            }
        }

        public void Dispose()
        {
            m_listener?.Close();
        }
    }
}
