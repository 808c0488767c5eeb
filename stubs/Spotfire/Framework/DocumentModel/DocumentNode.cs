// Stands in for the host API: a node of the document tree. Its services are those of the
// application that holds its document, or, while a factory creates it, of that application.
using System;
using System.Runtime.Serialization;
using Spotfire.Dxp.Application;

namespace Spotfire.Dxp.Framework.DocumentModel
{
    [Serializable]
    public abstract partial class DocumentNode
    {
        [ThreadStatic]
        internal static IServiceProvider Creating;

        /// <summary>
        /// Runs create with Creating set, so that nodes made outside a document find the services.
        /// </summary>
        internal static T CreateWith<T>(IServiceProvider services, Func<T> create)
        {
            Creating = services;
            try
            {
                return create();
            }
            finally
            {
                Creating = null;
            }
        }

        [NonSerialized]
        internal DocumentNode Parent;

        protected DocumentNode()
        {
        }

        protected DocumentNode(SerializationInfo info, StreamingContext context)
        {
        }

        public DocumentNodeContext Context
        {
            get { return new DocumentNodeContext(this); }
        }

        /// <summary>
        /// The application's services, and the node's document.
        /// </summary>
        public T GetService<T>() where T : class
        {
            if (typeof(T) == typeof(Document))
                return Context.GetAncestor<Document>() as T;
            return Services?.GetService(typeof(T)) as T;
        }

        internal IServiceProvider Services
        {
            get { return (IServiceProvider)Context.GetAncestor<Document>()?.Application ?? Creating; }
        }
    }

    public sealed class DocumentNodeContext
    {
        private readonly DocumentNode m_node;

        internal DocumentNodeContext(DocumentNode node)
        {
            m_node = node;
        }

        public T GetService<T>() where T : class
        {
            return m_node.GetService<T>();
        }

        /// <summary>
        /// The nearest node of type T from this node up, the node itself included.
        /// </summary>
        public T GetAncestor<T>() where T : DocumentNode
        {
            for (DocumentNode node = m_node; node != null; node = node.Parent)
            {
                if (node is T found)
                    return found;
            }
            return null;
        }
    }
}
