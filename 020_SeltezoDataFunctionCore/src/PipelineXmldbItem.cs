using System.Collections.Generic;

namespace Seltezo.DataFunctionCore
{
    /// <summary>
    /// Item in the Pipeline Pilot xmldb.
    /// </summary>
	public class PipelineXmldbItem
    {
		#region Properties
		/// <summary>
		/// Is the item a folder ?
		/// </summary>
		public bool IsFolder
		{
			get { return m_XmldbItem.IsFolder; }
		}
		/// <summary>
		/// Name of the item in pipeline.
		/// </summary>
		public string Name
		{
			get { return m_XmldbItem.Name; }
		}
		/// <summary>
		/// Full path of the folder.
		/// </summary>
		public string FullPath
		{
			get { return m_XmldbItem.FullPath; }
		}
		/// <summary>
		/// Content of a folder.
		/// </summary>
		public IEnumerable<PipelineXmldbItem> Contents
		{
			get { return m_children; }
		}
		#endregion

		private com.scitegic.proxy.XmldbItem m_XmldbItem;
        private List<PipelineXmldbItem> m_children;

        /// <summary>
        /// Builds the whole subtree eagerly and recursively; a null Children list gives an empty
        /// Contents.
        /// </summary>
        public PipelineXmldbItem(com.scitegic.proxy.XmldbItem p_XmldbIem)
        {
            m_XmldbItem = p_XmldbIem;
            m_children = new List<PipelineXmldbItem>();

            if (m_XmldbItem.Children != null)
            {
                foreach (var child in m_XmldbItem.Children)
                {
                    m_children.Add(new PipelineXmldbItem(child));
                }
            }
        }
	}
}
