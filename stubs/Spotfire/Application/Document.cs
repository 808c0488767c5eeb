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
    public sealed partial class Document : DocumentNode
    {
        private readonly StyleProperties m_visualContentStyle = new StyleProperties("#FFFFFF", "#333333", "Arial, sans-serif", "12px");

        internal Document(AnalysisApplication application)
        {
            Application = application;
            ActivePageReference = new Page();
            Pages = new PageCollection { Parent = this };
            Pages.AddItem(ActivePageReference);
            Data.Parent = this;
            ScriptManager = new Scripting.ScriptManager(this);
        }

        public new class PropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Styles = CreatePropertyName("Styles");
        }

        public Scripting.ScriptManager ScriptManager { get; }

        /// <summary>
        /// Whether the document is the one the application has open.
        /// </summary>
        public bool IsAttached
        {
            get { return Application.Document == this; }
        }

        internal AnalysisApplication Application { get; }

        public DataManager Data { get; } = new DataManager();

        public Page ActivePageReference { get; set; }

        /// <summary>
        /// A new document has one page, the active one.
        /// </summary>
        public PageCollection Pages { get; }

        /// <summary>
        /// This stub hands back the same fixed style object (white background, dark grey text,
        /// Arial at 12px) for every element and ignores the element asked for, whereas Spotfire
        /// gives each element the style of the document's theme.
        /// </summary>
        public StyleProperties GetStyle(StyleElement element)
        {
            return m_visualContentStyle;
        }
    }

    public sealed class PageCollection : DocumentNodeListBase<Page>
    {
        internal PageCollection()
        {
        }

        public bool TryGetPage(Guid id, out Page page)
        {
            page = this.FirstOrDefault(p => p.Id == id);
            return page != null;
        }

        public Page AddNew(string title = "Page")
        {
            Page page = new Page { Title = title };
            AddItem(page);
            return page;
        }
    }

    public sealed class Page : DocumentNode
    {
        internal Page()
        {
            Panels = new PanelCollection(this) { Parent = this };
            Visuals.Parent = this;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public string Title { get; set; } = "Page";

        public PanelCollection Panels { get; }

        public Visuals.VisualCollection Visuals { get; } = new Visuals.VisualCollection();

        /// <summary>
        /// Lays the page out; the stand-in's pages have no layout.
        /// </summary>
        public void AutoConfigure()
        {
        }
    }

    public sealed class PanelCollection : DocumentNodeListBase<CustomPanel>
    {
        private readonly Page m_page;

        internal PanelCollection(Page page)
        {
            m_page = page;
        }

        public bool TryGetPanel<T>(out T panel) where T : CustomPanel
        {
            panel = this.OfType<T>().FirstOrDefault();
            return panel != null;
        }

        public bool TryGetPanel(TypeIdentifier typeId, out Panel panel)
        {
            panel = this.FirstOrDefault(p => p.TypeId == typeId);
            return panel != null;
        }

        public Panel AddNew(TypeIdentifier typeId)
        {
            AnalysisApplication application = m_page.Context.GetAncestor<Document>().Application;
            return AddNew(application.Registry.Panels.Factories.First(f => f.TypeIdentifier == typeId));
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
            if (!application.GetService<LicenseManager>().IsGranted(factory.LicensedFunction))
                throw new InvalidOperationException("The panel " + factory.TypeIdentifier.Name + " is not licensed.");
            CustomPanel panel = DocumentNode.CreateWith(application, () => factory.Create(application));
            panel.TypeId = factory.TypeIdentifier;
            AddItem(panel);
            panel.DeclareInternalEventHandlers();
            return panel;
        }
    }
}
