using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Threading;

namespace Seltezo.DataSource.LiveDesign.Images
{
	/// <summary>
	/// Defines type identifiers for the image renderer.
	/// </summary>
	public class LiveDesignColumnImageRendererTypeIdentifiers : CustomTypeIdentifiers
	{
		/// <summary>
		/// The image renderer's id. NOTE: the id must be a string for persistence. Also, if the string is empty, the identifier will not load.
		/// </summary>
		public static readonly CustomTypeIdentifier LiveDesignColumnImageRenderer = CreateTypeIdentifier("Seltezo.DataSource.LiveDesign.Images.LiveDesignColumnImageRenderer", "Seltezo LiveDesign Image", "Renders images from LiveDesign data sources.");
	}
}
