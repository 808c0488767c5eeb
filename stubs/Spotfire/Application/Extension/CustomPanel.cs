// Stands in for the host API: an add-in's panel (a document node), the factory that creates it,
// and the view that serves its web page.
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Runtime.Serialization;
using Spotfire.Dxp.Application.Layout;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.License;

namespace Spotfire.Dxp.Application.Extension
{
    [Serializable]
    public abstract class CustomPanel : Panel
    {
        protected CustomPanel()
        {
        }

        protected CustomPanel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    internal interface IPanelFactory
    {
        CustomTypeIdentifier TypeIdentifier { get; }
        LicensedFunction LicensedFunction { get; }
        Type PanelType { get; }
        CustomPanel Create(IServiceProvider context);
    }

    public abstract class CustomPanelFactory<T> : IPanelFactory where T : CustomPanel
    {
        private readonly CustomTypeIdentifier m_typeIdentifier;
        private readonly LicensedFunction m_license;

        protected CustomPanelFactory(CustomTypeIdentifier typeIdentifier, Image icon, DockingPlacement placement, PanelState state, LicensedFunction license)
        {
            m_typeIdentifier = typeIdentifier;
            m_license = license;
        }

        protected abstract T CreateCore(IServiceProvider context);

        CustomTypeIdentifier IPanelFactory.TypeIdentifier
        {
            get { return m_typeIdentifier; }
        }

        LicensedFunction IPanelFactory.LicensedFunction
        {
            get { return m_license; }
        }

        Type IPanelFactory.PanelType
        {
            get { return typeof(T); }
        }

        CustomPanel IPanelFactory.Create(IServiceProvider context)
        {
            return CreateCore(context);
        }
    }

    /// <summary>
    /// The host serves a view's resources by GET and its read/modify calls by POST.
    /// </summary>
    public abstract class CustomPanelView
    {
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Events the page has not fetched yet, as (handler name, JSON argument).
        /// </summary>
        internal readonly System.Collections.Concurrent.ConcurrentQueue<System.Tuple<string, string>> ClientEvents = new System.Collections.Concurrent.ConcurrentQueue<System.Tuple<string, string>>();

        /// <summary>
        /// Asks the page to run its handler of that name.
        /// </summary>
        protected void InvokeClientEventHandler(string name, string argument)
        {
            ClientEvents.Enqueue(System.Tuple.Create(name, argument));
        }

        internal abstract HttpContent GetResource(string path, NameValueCollection query);
        internal abstract string Read(string method, string args);
        internal abstract void Modify(string method, string args);
    }

    public abstract class CustomPanelView<T> : CustomPanelView where T : CustomPanel
    {
        private readonly T m_model;

        protected CustomPanelView(T model)
        {
            m_model = model;
        }

        protected virtual HttpContent GetResourceCore(string path, NameValueCollection query, T snapshotNode)
        {
            throw new NotSupportedException("No resource " + path);
        }

        protected virtual string ReadCore(string method, string args, T snapshotNode)
        {
            throw new NotSupportedException("No read method " + method);
        }

        protected virtual void ModifyCore(string method, string args, T liveNode)
        {
            throw new NotSupportedException("No modify method " + method);
        }

        protected virtual void OnUpdateRequiredCore()
        {
        }

        /// <summary>
        /// The page asks for what it shows each time, so there is nothing to drop.
        /// </summary>
        protected void Invalidate()
        {
        }

        internal override HttpContent GetResource(string path, NameValueCollection query)
        {
            return GetResourceCore(path, query, m_model);
        }

        internal override string Read(string method, string args)
        {
            return ReadCore(method, args, m_model);
        }

        internal override void Modify(string method, string args)
        {
            ModifyCore(method, args, m_model);
        }
    }
}
