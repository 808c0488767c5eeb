namespace Seltezo.Sketcher.Panel.DTO
{
    /// <summary>
    /// DTO to save current sketch and molfilter state
    /// </summary>
    public class SketchToSaveDTO
    {
        public SketchToSaveDTO()
        {
        }

        /// <summary>
        /// Sketch holds the drawing; DocPropToUse names the document property it is written to.
        /// </summary>
        public string Sketch { get; set; }

        public string DocPropToUse { get; set; }
    }

}
