// Stands in for the host API: the document, its pages and their panels, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.License;
using Spotfire.Dxp.Framework.Styles;

namespace Spotfire.Dxp.Application
{
    public sealed class Document : DocumentNode
    {
        private readonly StyleProperties m_visualContentStyle = new StyleProperties("#FFFFFF", "#333333", "Arial, sans-serif", "12px");

        internal Document(AnalysisApplication application)
        {
            Application = application;
            ActivePageReference = new Page { Parent = this };
            ScriptManager = new Scripting.ScriptManager(this);
        }

        public Scripting.ScriptManager ScriptManager { get; }

        internal AnalysisApplication Application { get; }

        public DataManager Data { get; } = new DataManager();

        public Page ActivePageReference { get; }

        public StyleProperties GetStyle(StyleElement element)
        {
            return m_visualContentStyle;
        }
    }

    public sealed class Page : DocumentNode
    {
        internal Page()
        {
            Panels = new PanelCollection(this);
        }

        public PanelCollection Panels { get; }
    }

    public sealed class PanelCollection : IEnumerable<CustomPanel>
    {
        private readonly Page m_page;
        private readonly List<CustomPanel> m_panels = new List<CustomPanel>();

        internal PanelCollection(Page page)
        {
            m_page = page;
        }

        public bool TryGetPanel<T>(out T panel) where T : CustomPanel
        {
            panel = m_panels.OfType<T>().FirstOrDefault();
            return panel != null;
        }

        public T AddNew<T>() where T : CustomPanel
        {
            AnalysisApplication application = m_page.Context.GetAncestor<Document>().Application;
            return (T)AddNew(application.Registry.Panels.Factories.First(f => f.PanelType == typeof(T)));
        }

        /// <summary>
        /// A panel whose factory asks for a licensed function is refused unless the licence manager
        /// grants it.
        /// </summary>
        internal CustomPanel AddNew(IPanelFactory factory)
        {
            AnalysisApplication application = m_page.Context.GetAncestor<Document>().Application;
            if (factory.LicensedFunction != null && !application.GetService<LicenseManager>().IsEnabled(factory.LicensedFunction))
                throw new InvalidOperationException("The panel " + factory.TypeIdentifier.Name + " is not licensed.");
            CustomPanel panel;
            DocumentNode.Creating = application;
            try
            {
                panel = factory.Create(application);
            }
            finally
            {
                DocumentNode.Creating = null;
            }
            panel.Parent = m_page;
            m_panels.Add(panel);
            return panel;
        }

        public IEnumerator<CustomPanel> GetEnumerator()
        {
            return m_panels.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
