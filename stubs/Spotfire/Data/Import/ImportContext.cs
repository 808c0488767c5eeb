// Stands in for the host API: the services a data function run works with, the document among them.
using System;
using Spotfire.Dxp.Application;

namespace Spotfire.Dxp.Data.Import
{
    public sealed class ImportContext : IServiceProvider
    {
        private readonly AnalysisApplication m_application;

        internal ImportContext(AnalysisApplication application)
        {
            m_application = application;
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Document) ? m_application.Document : m_application.GetService(serviceType);
        }

        public T GetService<T>() where T : class
        {
            return GetService(typeof(T)) as T;
        }
    }
}
