// Example of 015, a library of dialogs made for other programs: LibraryView on the host runner's
// application, with the data function add-in (022) loaded and its server preference set.
// LibraryViewExample.exe SERVER_URL LIBRARY_FOLDER
using System;
using System.IO;
using System.Windows.Forms;
using Seltezo.DataFunctionCore;
using Seltezo.DataFunctionPanel;
using Spotfire.Dxp.Framework.Preferences;
using SpotfireHost;

namespace Seltezo.DataFunctionForms.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string preferences = Path.Combine(Path.GetTempPath(), "LibraryViewExample-preferences.json");
            using (var host = new HostRunner(new[] { typeof(DataFunctionsConnectorCustomPanelAddIn).Assembly }, preferences, args[1], 0, Console.Out))
            {
                host.Execute("pref SeltezoPipelinePilotDataFunction ServerRoot " + args[0]);
                var preference = host.Application.GetService<PreferenceManager>().GetPreference<DataFunctionConnectorPreference>();
                var context = new ModelContext(new PipelineClient(), host.Application, new DataFunctionConnectorPreference.Data(preference, host.Application));
                Application.Run(new LibraryView(new LibraryModel(context)));
            }
        }
    }
}
