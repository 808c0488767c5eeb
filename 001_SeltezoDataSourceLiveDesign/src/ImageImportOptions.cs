/*
 * Holds the default per-format import flags that LiveDesignDataSource copies into its Generate
 * settings the first time its model is built.
 */
using Seltezo.DataSource.LiveDesign.Preferences;
using Spotfire.Dxp.Application;

namespace Seltezo.DataSource.LiveDesign
{
	public class ImageImportOptions
	{
		public bool ImportSmiles { get; set; }
		public bool ImportMolFile { get; set; }
		public bool ImportInChi { get; set; }
		public bool ImportPNG { get; set; }
		public bool ImportLiveReportImage { get; set; }
	}
}
