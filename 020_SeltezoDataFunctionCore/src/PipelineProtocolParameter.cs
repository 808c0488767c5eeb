using com.scitegic.proxy;
using System;

namespace Seltezo.DataFunctionCore
{
	/// <summary>
	/// Information about a pipeline pilot protocol parameter.
	/// </summary>
    public class PipelineProtocolParameter
    {
		#region Properties

		/// <summary>
		/// Name of the parameter.
		/// </summary>
		public string Name
		{
			get { return m_protocolParam.Name; }
		}
		/// <summary>
		/// Type of the parameter.
		/// </summary>
		public string Type
		{
			get { return m_protocolParam.Type; }
		}
		/// <summary>
		/// Help associated to the parameter.
		/// </summary>
		public string Help
		{
			get { return m_protocolParam.Help; }
		}
		/// <summary>
		/// Class of the parameter.
		/// </summary>
		public string Class
		{
			// The value "advanced" makes PipelineProtocolInfo skip the parameter.
			get { return m_protocolParam.Get_class(); }
		}
		/// <summary>
		/// Check if the parameter can have multi-values.
		/// </summary>
		public bool MultipleSelect
		{
			// A true value makes the input a Column (list) parameter instead of a single value.
			get { return m_protocolParam.MultipleSelect; }
		}
		/// <summary>
		/// Check if the parameter is required.
		/// </summary>
		public bool Required
		{
			get { return m_protocolParam.Required; }
		}
		/// <summary>
		/// Check if the parameter is an implementation.
		/// </summary>
		public bool Implementation
		{
			get { return m_protocolParam.Implementation; }
		}
		#endregion

        private ParameterInfo m_protocolParam;
   
        /// <summary>
        /// Thin read-only wrapper; every property is read from the wrapped ParameterInfo on each
        /// call.
        /// </summary>
        public PipelineProtocolParameter(ParameterInfo p_protocolParam)
        {
            m_protocolParam = p_protocolParam;
        }
    }
}
