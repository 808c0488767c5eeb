// Stands in for the host API: an add-in's value renderer (draws one cell value), its settings (a
// document node) and the factory the host asks which columns it renders and for new renderers.
using System;
using System.Runtime.Serialization;
using Spotfire.Dxp.Application.Visuals.ValueRenderers;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.License;
using Spotfire.Dxp.Framework.Threading;

namespace Spotfire.Dxp.Application.Extension
{
    public enum CachingBehavior
    {
        User
    }

    public abstract class CustomValueRenderer
    {
        protected abstract void RenderCore(ValueRendererSettings rendererSettings, ValueRendererArgs args, ValueRendererResult renderingResult);

        internal void Render(ValueRendererSettings rendererSettings, ValueRendererArgs args, ValueRendererResult renderingResult)
        {
            RenderCore(rendererSettings, args, renderingResult);
        }
    }

    [Serializable]
    public abstract class CustomValueRendererSettings : ValueRendererSettings
    {
        protected CustomValueRendererSettings()
        {
        }

        protected CustomValueRendererSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected virtual Trigger GetRenderTriggerCore()
        {
            return null;
        }
    }

    internal interface IValueRendererFactory
    {
        CustomTypeIdentifier TypeIdentifier { get; }
        LicensedFunction LicensedFunction { get; }
        float GetRendererMatch(DataValueProperties dataValueProperties);
        int ThreadCount { get; }
        ValueRendererSettings CreateRendererSettings();
        CustomValueRenderer CreateRenderer();
    }

    public abstract class CustomValueRendererFactory<TRenderer, TSettings> : IValueRendererFactory
        where TRenderer : CustomValueRenderer
        where TSettings : CustomValueRendererSettings
    {
        private readonly CustomTypeIdentifier m_typeIdentifier;
        private readonly LicensedFunction m_license;

        /// <summary>
        /// Only the type identifier and the required licence are kept.
        /// </summary>
        protected CustomValueRendererFactory(CustomTypeIdentifier typeIdentifier, LicensedFunction requiredLicense)
        {
            m_typeIdentifier = typeIdentifier;
            m_license = requiredLicense;
        }

        protected abstract float GetRendererMatchCore(DataValueProperties dataValueProperties);

        protected abstract ThreadingModel GetThreadingModelCore();

        protected abstract TSettings CreateRendererSettingsCore();

        protected abstract bool SupportsCreateRendererCore { get; }

        protected abstract TRenderer CreateRendererCore();

        protected abstract CachingBehavior GetCachingBehaviorCore();

        protected abstract object GetModelKeyCore(TSettings settings);

        CustomTypeIdentifier IValueRendererFactory.TypeIdentifier
        {
            get { return m_typeIdentifier; }
        }

        LicensedFunction IValueRendererFactory.LicensedFunction
        {
            get { return m_license; }
        }

        float IValueRendererFactory.GetRendererMatch(DataValueProperties dataValueProperties)
        {
            return GetRendererMatchCore(dataValueProperties);
        }

        int IValueRendererFactory.ThreadCount
        {
            // Only the thread count of the returned threading model is exposed, and
            // GetThreadingModelCore runs on each read.
            get { return GetThreadingModelCore().ThreadCount; }
        }

        ValueRendererSettings IValueRendererFactory.CreateRendererSettings()
        {
            return CreateRendererSettingsCore();
        }

        /// <summary>
        /// Calls CreateRendererCore directly. SupportsCreateRendererCore, GetCachingBehaviorCore
        /// and GetModelKeyCore are not consulted by this factory.
        /// </summary>
        CustomValueRenderer IValueRendererFactory.CreateRenderer()
        {
            return CreateRendererCore();
        }
    }
}
