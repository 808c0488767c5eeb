using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.Renderers
{
    /// <summary>
    /// Represents a molecule structure with atom highlighting information.
    /// </summary>
    public class ZalrerenMolecule
    {
        /// <summary>
        /// Gets or sets the molecule structure in MOL block format.
        /// </summary>
        [JsonProperty("molBlock")]
        public string MolBlock { get; set; }

        /// <summary>
        /// Gets or sets the list of atom highlight groups.
        /// </summary>
        [JsonProperty("highlightedAtoms")]
        public List<HighlightGroup> HighlightedAtoms { get; set; } = new List<HighlightGroup>();

        /// <summary>
        /// Gets or sets the list of bond highlight groups.
        /// </summary>
        [JsonProperty("highlightedBonds")]
        public List<HighlightGroup> HighlightedBonds { get; set; } = new List<HighlightGroup>();
    }

    /// <summary>
    /// Represents a group of atoms or bonds to be highlighted with the same color.
    /// </summary>
    public class HighlightGroup
    {
        /// <summary>
        /// Gets or sets the indexes of atoms or bonds to highlight.
        /// </summary>
        [JsonProperty("indexes")]
        public List<int> Indexes { get; set; } = new List<int>();

        /// <summary>
        /// Gets or sets the highlight color in hex format (e.g., "#FF0000BF" or "blue").
        /// </summary>
        [JsonProperty("color")]
        public string Color { get; set; } = "blue";

        /// <summary>
        /// Gets or sets the opacity of the highlight.
        /// </summary>
        [JsonProperty("opacity")]
        public double Opacity { get; set; } = 0.5;
    }
}
