using System;
using System.Collections.Generic;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Visuals.ValueRenderers;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework;
using Spotfire.Dxp.Framework.Threading;
using Spotfire.Dxp.Framework.License;
using Environment = System.Environment;
using Seltezo.RDKit.Common;
using Seltezo.Renderers.Utils;

namespace Seltezo.Renderers
{
    public class MoleculeRendererFactory : CustomValueRendererFactory<MoleculeRenderer, MoleculeRendererSettings>
    {
        public MoleculeRendererFactory(CustomTypeIdentifier typeId, LicensedFunction requiredLicense) : base(typeId, requiredLicense)
        {
        }
        
        /// <summary>
        /// Since we don't want to process all string and binary columns, e.g., documents, we need somehow to help the engine decide which columns will be rendered via this. To achieve this, we return a float value representing
        /// how preferred this value renderer for processing the given data type. The approach is flexible, however for now, we simply rely on the reported data type.
        /// However, at a later time, you may also rely on other value renderer settings such as the pattern used for displaying or some settings in the renderer like a regex pattern.
        /// Note, if you want for scatter plots to work in the desired way you have to return zero in case no content type information is available.
        /// </summary>
        /// <param name="dataValueProperties"></param>
        /// <returns>the preference level for which this renderer needs to handle the given dataValueProperties.</returns>
        protected override float GetRendererMatchCore(DataValueProperties dataValueProperties)
        {
            // A fresh settings instance is created only to look up the user's affinity, on every
            // match query.
            var contentTypeAffinityContainer = RendererContext.GetUserContentTypeAffinity(new MoleculeRendererSettings());
            if ((dataValueProperties.DataType == DataType.String
                 || dataValueProperties.DataType == DataType.Binary)
                && IsSupportedMoleculeContent(dataValueProperties.ContentType))
            {
                return (int)contentTypeAffinityContainer.DefaultContentTypeAffinity;
            }
            return 0f;
        }
        
        /// <summary>
        /// To get good rendering performance you have to be careful when choosing a threading model.
        /// </summary>
        /// <returns></returns>
        protected override ThreadingModel GetThreadingModelCore()
        {
            // One core is left free for the rest of the application: with 8 processors, 7 render
            // threads run. A single-core machine still gets 1 thread.
            return ThreadingModel.CreateDedicatedThreadingModel(Environment.ProcessorCount > 1 ? Environment.ProcessorCount - 1 : 1);
        }
        
        /// <summary>
        /// To get all of the supported raw content types see the product documentation. Keep in mind that the input will be lowercased. That is why all of the strings here are defined in lowercases.
        /// </summary>
        /// <param name="contentType"></param>
        /// <returns></returns>
        private bool IsSupportedMoleculeContent(string contentType)
        {
            // A null contentType is not supported. Trimming and lowercasing make " SMILES " match
            // "smiles".
            return contentType != null && SupportedContentType.Contains(contentType.Trim().ToLower());
        }

        /// <summary>
        /// Only override this method if you need other settings class rather than the base settings.
        /// </summary>
        /// <returns></returns>
        protected override MoleculeRendererSettings CreateRendererSettingsCore()
        {
            return new MoleculeRendererSettings();
        }
        
        protected override bool SupportsCreateRendererCore => true;
        protected override MoleculeRenderer CreateRendererCore()
        {
            return new MoleculeRenderer();
        }

        /// <summary>
        /// Results are cached per user. The model key below decides when settings count as equal.
        /// </summary>
        protected override CachingBehavior GetCachingBehaviorCore()
        {
            return CachingBehavior.User;
        }

        protected override Object GetModelKeyCore(MoleculeRendererSettings settings)
        {
            return settings.GetModelKey();
        }

        /// <summary>
        /// Must stay lowercase to match the normalisation above. A type listed here that has no
        /// entry in the renderer's strategy table shows "Unsupported content type" rather than
        /// falling back to another renderer.
        /// </summary>
        private static readonly HashSet<string> SupportedContentType = new HashSet<string>
        {
            "chemical/x-mdl-sdfile",
            "chemical/x-mdl-molfile",
            "chemical/mdl-molfile-v3000",
            "chemical/x-mdl-molfile-v3000",
            "mol",
            "chemical/x-daylight-smiles",
            "chemical/smiles",
            "chemical/x-smiles",
            "smiles",
            "chemical/x-inchi",
            "chemical/x-seltezo-mol"
        };
    }
}
