// Stands in for the host API: a panel of a page, with its type, its docking place and whether it
// is shown; a change of Visible runs the handlers triggered by it.
using System;
using System.Runtime.Serialization;
using Spotfire.Dxp.Application.Layout;
using Spotfire.Dxp.Framework.DocumentModel;

namespace Spotfire.Dxp.Application
{
    [Serializable]
    public abstract class Panel : DocumentNode
    {
        private bool m_visible;

        protected Panel()
        {
        }

        protected Panel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public new class PropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Visible = CreatePropertyName("Visible");
        }

        public TypeIdentifier TypeId { get; internal set; }

        public DockingPlacement Placement { get; internal set; }

        public bool Visible
        {
            get { return m_visible; }
            set
            {
                if (m_visible == value)
                    return;
                m_visible = value;
                OnPropertyChanged(PropertyNames.Visible);
            }
        }
    }
}
