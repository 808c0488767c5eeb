/*
 * Copies the export-option flags of a LiveDesignDataSource into a flat object whose properties
 * Newtonsoft.Json serializes under fixed camelCase keys. The flags are copied once, in the
 * constructor, so the view is a snapshot of the data source's settings.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign
{

    public class LiveDesignDataSourceExportView {

        /// <summary>
        /// Each flag is a bool copied by value, so later changes on the data source do not reach
        /// this view. A null dataSource throws at the first read.
        /// </summary>
        public LiveDesignDataSourceExportView(LiveDesignDataSource dataSource)
        {
            this.GenerateMolFile = dataSource.GenerateMolFile;
            this.GenerateSmiles = dataSource.GenerateSmiles;
            this.GeneratePNG = dataSource.GeneratePNG;
            this.GenerateLiveReportImage = dataSource.GenerateLiveReportImage;
            this.GenerateInChi = dataSource.GenerateInChi;
            this.ExportAllColumns = dataSource.ExportAllColumns;
            this.ExportAllRows = dataSource.ExportAllRows;
            this.ConvertFreeformToTags = dataSource.ConvertFreeformToTags;
        }

        /// <summary>
        /// The JsonProperty names set the JSON keys apart from the C# names, so renaming a property
        /// leaves the serialized output unchanged.
        /// </summary>
        [JsonProperty("convertFreeformToTags")]
        public bool ConvertFreeformToTags { get; set; }

        [JsonProperty("exportAllRows")]
        public bool ExportAllRows { get; set; }
        [JsonProperty("exportAllColumns")]
        public bool ExportAllColumns { get; set; }
        [JsonProperty("generateInChi")]
        public bool GenerateInChi { get; set; }
        [JsonProperty("generateLiveReportImage")]
        public bool GenerateLiveReportImage { get; set; }
        [JsonProperty("generatePNG")]
        public bool GeneratePNG { get; set; }
        [JsonProperty("generateSmiles")]
        public bool GenerateSmiles { get; set; }
        [JsonProperty("generateMolFile")]
        public bool GenerateMolFile { get; set; }
    }

} // Fin du namespace
