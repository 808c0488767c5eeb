// Stands in for the host program: the host runner's command line.
// SpotfireHost.exe [--port N] [--prefs FILE] [--library DIR] [ADDIN.dll ...] [COMMANDS-FILE]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SpotfireHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SpotfireHost");
            string prefs = Path.Combine(appData, "preferences.json");
            string library = Path.Combine(appData, "Library");
            List<string> addIns = new List<string>();
            string commandFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--prefs") prefs = args[++i];
                else if (args[i] == "--library") library = args[++i];
                else if (args[i].EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) addIns.Add(Path.GetFullPath(args[i]));
                else commandFile = args[i];
            }
            if (addIns.Count == 0)
                addIns.AddRange(DefaultAddIns(AppDomain.CurrentDomain.BaseDirectory));
            // The host's environment holds TMP, which add-ins read.
            if (Environment.GetEnvironmentVariable("TMP") == null)
                Environment.SetEnvironmentVariable("TMP", Path.GetTempPath());

            using (HostRunner host = new HostRunner(addIns.Select(Assembly.LoadFrom), prefs, library, port, Console.Out))
            {
                TextReader commands = commandFile == null ? Console.In : new StreamReader(commandFile);
                string line;
                while ((line = commands.ReadLine()) != null)
                {
                    if (line.Trim() == "serve")
                    {
                        host.Serve();
                        // Keeps serving panels until stdin closes.
                        while (Console.In.ReadLine() != null) { }
                        break;
                    }
                    host.Execute(line);
                }
            }
            return 0;
        }

        /// <summary>
        /// Each add-in of AddIns/NAME/NAME.dll beside the runner, in its own folder with its own
        /// files. The web twins of 001's and 012's add-ins register the same tools, panels and event
        /// handlers, as a web client's host loads them instead: they are loaded only when named.
        /// </summary>
        public static IEnumerable<string> DefaultAddIns(string runnerFolder)
        {
            return Directory.GetDirectories(Path.Combine(runnerFolder, "AddIns"))
                .Select(folder => Path.Combine(folder, Path.GetFileName(folder) + ".dll"))
                .Where(f => Path.GetFileName(f) != "Seltezo.DataSource.LiveDesign.Web.dll" && Path.GetFileName(f) != "Seltezo.WebPanelForWebPlayer.dll");
        }
    }
}
