// Stands in for the host API: the pages of a library analysis and their panels, kept beside its
// "*.dxp" file in "<file>.panels" (a JSON array: per page its title and its panels' type names and
// visibility). A saved panel whose add-in is not loaded, or whose licensed function is not
// granted, comes back as a PanelStandIn.
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.License;

namespace Spotfire.Dxp.Application
{
    public sealed partial class AnalysisApplication
    {
        private JObject PropertiesJson()
        {
            var json = new JObject();
            foreach (DataProperty property in Document.Data.Properties.GetProperties(DataPropertyClass.Document))
            {
                json[property.Name] = property.Value?.ToString();
            }
            return json;
        }

        private JArray PagesJson()
        {
            return new JArray(Document.Pages.Select(page => new JObject
            {
                ["title"] = page.Title,
                ["panels"] = new JArray(page.Panels.Select(panel => new JObject
                {
                    ["type"] = (panel as PanelStandIn)?.MissingExtensionName ?? Registry.Panels.Factories.First(f => f.PanelType == panel.GetType()).TypeIdentifier.Name,
                    ["visible"] = panel.Visible
                }))
            }));
        }

        private static void OpenPages(Document document, string file)
        {
            if (!File.Exists(file + ".panels"))
                return;
            JArray pages = JArray.Parse(File.ReadAllText(file + ".panels"));
            for (int i = 0; i < pages.Count; i++)
            {
                Page page = i == 0 ? document.Pages[0] : document.Pages.AddNew();
                page.Title = (string)pages[i]["title"];
                foreach (JToken saved in pages[i]["panels"])
                {
                    string type = (string)saved["type"];
                    IPanelFactory factory = document.Application.Registry.Panels.Factories.FirstOrDefault(f => f.TypeIdentifier.Name == type);
                    CustomPanel panel;
                    if (factory != null && document.Application.GetService<LicenseManager>().IsGranted(factory.LicensedFunction))
                        panel = page.Panels.AddNew(factory);
                    else
                        page.Panels.AddItem(panel = new PanelStandIn(type));
                    panel.Visible = (bool)saved["visible"];
                }
            }
        }

        /// <summary>
        /// Whether the document differs from the library analysis it was opened from or saved to.
        /// </summary>
        private bool IsDirty()
        {
            string file = m_libraryItem?.File;
            return file == null || !File.Exists(file + ".panels")
                || !JToken.DeepEquals(JObject.Parse(File.ReadAllText(file)), PropertiesJson())
                || !JToken.DeepEquals(JArray.Parse(File.ReadAllText(file + ".panels")), PagesJson());
        }
    }
}
