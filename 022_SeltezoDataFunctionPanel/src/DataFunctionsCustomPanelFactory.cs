/*
 * Registers the Pipeline Pilot data functions panel with the host application and builds a new,
 * empty panel model each time the host asks for one.
 */
using System;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Layout;
using Spotfire.Dxp.Framework.License;

namespace Seltezo.DataFunctionPanel
{
    public sealed class DataFunctionsCustomPanelFactory : CustomPanelFactory<DataFunctionsCustomPanel>
    {
        /// <summary>
        /// The panel opens docked in the centre region at position 0. The null licensed function
        /// means creating the panel is not gated by a license function here.
        /// </summary>
        public DataFunctionsCustomPanelFactory() : base(DataFunctionsCustomPanelIdentifiers.DataFunctionsCustomPanel, Properties.Resources.Panel,
            new DockingPlacement(PanelRegion.Center, 0), PanelState.Docked, (LicensedFunction)null
            ) { }

        protected override DataFunctionsCustomPanel CreateCore(IServiceProvider context)
        {
            return new DataFunctionsCustomPanel();
        }
    }
}
