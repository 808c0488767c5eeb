/*
 * Registers the Spotfire custom type identifiers for the data source and its connector panel. Each
 * is built once, in a static readonly field, from an identifier name, a display name and a
 * description.
 */
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// Used by Spotfire to identifier the type of dataSource.
    /// </summary>
    public class LiveDesignDataSourceTypeIdentifier : CustomTypeIdentifiers
    {
        public static readonly CustomTypeIdentifier LiveDesignDataSource =
            CreateTypeIdentifier("Seltezo.DataSource.LiveDesign.LiveDesignDataSource" ,
            "LiveDesign Data Source by Seltezo", "LiveDesign Data Source for Spotfire by Seltezo");
        

        /// <summary>
        /// The panel identifier follows the same three-string pattern as the data source above.
        /// </summary>
        public static readonly CustomTypeIdentifier LiveDesignConnectorCustomPanel =
            CreateTypeIdentifier("Seltezo.DataSource.LiveDesign.Connector.LiveDesignConnectorCustomPanel",
            "Seltezo LiveDesign Connector", "The LiveDesign Connector Panel");
    }
}
