/*
 * Wraps a protocol's component description together with its already-fetched results, and builds
 * the list of input parameters a data function may expose. Parameters are filtered once in the
 * constructor and then returned as-is by the Parameters property; Results simply returns the list
 * passed in.
 */
using com.scitegic.proxy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltezo.DataFunctionCore
{
    /// <summary>
    /// Information about a pipeline pilot protocol. 
    /// </summary>
    public class PipelineProtocolInfo
    {
		#region Properties
		/// <summary>
		/// Description of the protocol.
		/// </summary>
        public string Description
        {
            get { return m_protocolInfo.Description; }
        }
		/// <summary>
		/// Input of the protocol.
		/// </summary>
        public IEnumerable<PipelineProtocolParameter> Parameters
        {
            get { return m_protocolParameters; }
        }
		/// <summary>
		/// Output of the protocol.
		/// </summary>
        public IEnumerable<PipelineProtocolResult> Results
        {
            get { return m_results; }
        }
		#endregion

		/// <summary>
		/// Names of parameters never exposed as inputs; matched exactly and case-sensitively
		/// against ParameterInfo.Name.
		/// </summary>
		private readonly string[] m_parameterBlacklist =
			new[] { "__PoolID", "Http Cookie Handling", "Reporting Stylesheet", "Keep Alive", "__NotificationProtocol" };

        private ComponentInfo m_protocolInfo;
        private List<PipelineProtocolParameter> m_protocolParameters;
		private List<PipelineProtocolResult> m_results;

        public PipelineProtocolInfo(ComponentInfo p_protocolInfo, List<PipelineProtocolResult> p_results)
        {
            m_protocolInfo = p_protocolInfo;
			m_results = p_results;

            FillInputParameters();
        }

        /// <summary>
        /// Fill the input parameters.
        /// </summary>
        private void FillInputParameters()
        {
            m_protocolParameters = new List<PipelineProtocolParameter>();
            foreach (ParameterInfo v_ParameterInfo in m_protocolInfo.Parameters)
            {
                // A parameter is skipped if it is an implementation parameter, its class is
                // exactly "advanced", or its name is in the blacklist; a required parameter of any
                // other class with an unlisted name is kept.
                if (v_ParameterInfo.Implementation
                    || v_ParameterInfo.Get_class().Equals("advanced")
                    || m_parameterBlacklist.Contains(v_ParameterInfo.Name))
                {
                    continue;
                }

                PipelineProtocolParameter v_param = new PipelineProtocolParameter(v_ParameterInfo);
                m_protocolParameters.Add(v_param);
            }
        }
	}
}
