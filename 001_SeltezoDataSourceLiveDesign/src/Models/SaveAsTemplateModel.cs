using Spotfire.Dxp.Application;

namespace Seltezo.DataSource.LiveDesign.Models
{
    /// <summary>
    /// Template settings on top of the connection and report fields it inherits; Clone from the
    /// base class does not copy these template fields.
    /// </summary>
    public class SaveAsTemplateModel : LiveDesignToolsModel
    {
        /// <summary>
		/// Gets or sets the template as name to save.
		/// </summary>
		/// <value>The template name.</value>
		public string TemplateName { get; set; }

        /// <summary>
        /// Gets or sets the template as description to save.
        /// </summary>
        /// <value>The template description.</value>
        public string TemplateDescription { get; set; }

        /// <summary>
        /// Gets or sets the template as path to save.
        /// </summary>
        /// <value>The template path.</value>
        public string TemplatePath { get; set; }

        /// <summary>
        /// Gets or sets a bool for the option Clear data before saving
        /// </summary>
        /// <value>The clear data bool for the CheckBox</value>
        public bool ClearData { get; set; }

        /// <summary>
        /// Leaves Application null; set it before use.
        /// </summary>
        public SaveAsTemplateModel()
			{
			}
		
    }
}
