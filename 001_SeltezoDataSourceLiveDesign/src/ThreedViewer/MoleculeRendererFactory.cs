/*
 * Registers MoleculeRenderer with the host. It claims string columns with the 3D content type at
 * full score, runs renderers on a dedicated thread pool, and creates settings and new renderers on
 * demand. Results are cached per user under a model key that changes every calendar day.
 */
using System;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Visuals.ValueRenderers;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.License;
using Spotfire.Dxp.Framework.Threading;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer
{
    public class MoleculeRendererFactory
        : CustomValueRendererFactory<MoleculeRenderer, MoleculeRendererSettings>
    {
        public MoleculeRendererFactory(CustomTypeIdentifier typeId, LicensedFunction requiredLicense) : base(
            typeId,
            requiredLicense)
        {
        }

        /// <summary>
        /// Exact, case-sensitive content type match; a null ContentType does not match.
        /// </summary>
        protected override float GetRendererMatchCore(DataValueProperties dataValueProperties)
        {
            // only activate if the name is our special name threed
            if (dataValueProperties.DataType == DataType.String &&  
                MoleculeRenderer.ThreeDContentType.Equals(dataValueProperties.ContentType))
            {
                // 100 is the only nonzero score this factory returns. Every other column gets 0.
                return 100;
            }
            else
            {
                return 0;
            }
        }

        protected override ThreadingModel GetThreadingModelCore()
        {
            // Uses one thread fewer than the processor count, but never fewer than one: 8
            // processors give 7 threads, and 1 processor gives 1.
            return ThreadingModel.CreateDedicatedThreadingModel(
                Environment.ProcessorCount > 1 ? Environment.ProcessorCount - 1 : 1);
        }

        protected override MoleculeRendererSettings CreateRendererSettingsCore()
        {
            return new MoleculeRendererSettings();
        }

        protected override bool SupportsCreateRendererCore
        {
            get { return true; }
        }

        protected override MoleculeRenderer CreateRendererCore()
        {
            return new MoleculeRenderer();
        }

        protected override CachingBehavior GetCachingBehaviorCore()
        {
            return CachingBehavior.User;
        }

        protected override object GetModelKeyCore(MoleculeRendererSettings settings)
        {
            // The key embeds today's date, so a model keyed on one day is not reused on the next.
            // The settings argument does not affect the key.
            return string.Format("Seltezo.Renderer.{0}", DateTime.Today);
        }
    }
}
