/*
 * Describes a HELM rendering request and turns it into the path and query string that are appended
 * to the image service URL.
 */
using System;

namespace Seltezo.Renderers.Helm
{
    /// <summary>
    /// Every name other than Spotfire is sent lowercased as colorSchema, for example SpotfireKelly8
    /// becomes spotfirekelly8.
    /// </summary>
    public enum ColorSchema
    {
        Spotfire,
        Charge,
        Cinema,
        Clustal,
        Lesk,
        Maeditor,
        Natural,
        Rasmol,
        Shapely,
        SpotfirePlus,
        SpotfireKelly8,
        SpotfireKelly,
        SpotfireUaa
    }

    public class HelmToImageRequest
    {
        public string HelmNotation { get; set; }
        public string CompareWith { get; set; }
        public int? SequenceIndexFrom { get; set; }
        public bool Linear { get; set; }
        public bool UsePng { get; set; }
        public ColorSchema ColorSchema { get; set; }

        /// <summary>
        /// Only non-default settings are added. A blank CompareWith, a null index, false flags and
        /// the Spotfire schema are left out, so a default request yields an empty query. The return
        /// value of each Add is kept as the new result.
        /// </summary>
        public QueryString GetQueryString()
        {
            var result = new QueryString();

            if (!String.IsNullOrWhiteSpace(CompareWith))
            {
                result = result.Add("compareWith", CompareWith);
            }

            if (SequenceIndexFrom != null)
            {
                result = result.Add("seqIndexFrom", SequenceIndexFrom.ToString());
            }

            if (Linear)
            {
                // Booleans are sent only when true, as the lowercase text true.
                result = result.Add("linear", Linear.ToString().ToLower());
            }

            if (UsePng)
            {
                result = result.Add("usePNG", UsePng.ToString().ToLower());
            }

            if (ColorSchema != ColorSchema.Spotfire)
            {
                result = result.Add("colorSchema", Enum.GetName(typeof(ColorSchema), ColorSchema).ToLower());
            }
            return result;
        }

        public string GetUrlPart()
        {
            // The notation goes into the path escaped as one segment, and QueryString supplies the leading "?"
            // when it has parameters.
            return String.Format("{0}{1}", Uri.EscapeDataString(HelmNotation ?? String.Empty), GetQueryString());
        }
    }
}
