/*
 * Base preference type that supplies the shared "Seltezo Renderers" category, a default
 * "Configuration" subcategory, and the version string that subclasses pass to their preference
 * properties.
 */
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;
using System;
using System.ComponentModel;

namespace Seltezo.Renderers.Preferences
{
    [PersistenceVersion(1, 0)]
    [Serializable]
    public class BaseRendererPreferences : CustomPreference
    {
        public static readonly string Version = "1.0";
        
        public override string Category => "Seltezo Renderers";
        public override string SubCategory => "Configuration";

    }
}
