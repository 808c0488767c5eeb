using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using System.Xml;
using System.Xml.Schema;
using System.Web.Services.Description;
using com.scitegic.proxy;

namespace Seltezo.DataFunctionCore
{
	/// <summary>
	/// Result of a Pipeline Pilot Protocol/component
	/// </summary>
    public class PipelineProtocolResult
    {
		#region Properties
		/// <summary>
		/// Name of the result.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Data type of the result.
		/// </summary>
		public string Type { get; private set; }
		#endregion

        public const string FILENAME_TYPE = "FILENAME_TYPE";
        public const string DEFAULT_FILENAME_PREFIX = "OutputTable";
        public const string FILENAME_SUFFIX = ".sbdf";

        private Regex m_filenameRegExp;

		public PipelineProtocolResult(string p_name, string p_type)
		{
			Name = p_name;
			Type = p_type;
            // The dot is unescaped, so it matches any character: "Resultsxsbdf" counts as a file
            // name too. Case is ignored.
            m_filenameRegExp = new Regex(@"^(.*).sbdf$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

            // A name ending in sbdf overrides the WSDL type, so the result is treated as a table
            // file.
            if (m_filenameRegExp.IsMatch(Name))
            {
                Type = FILENAME_TYPE;
            }
		}

        /// <summary>
        /// Non-file results share the default prefix "OutputTable"; file results yield the name
        /// without the suffix, e.g. "Assay.sbdf" gives "Assay".
        /// </summary>
        public string GetFilenamePrefix()
        {
            if (!Type.Equals(FILENAME_TYPE))
            {
                return DEFAULT_FILENAME_PREFIX;
            }

            Match m = m_filenameRegExp.Match(Name);
            if (m.Groups.Count < 2)
            {
                throw new Exception("Outpout parameter format not as expected.");
            }
            return m.Groups[1].Value;
        }

        /// <summary>
        /// Get the list of output columns of a protocol.
        /// </summary>
        /// <param name="p_pipelineRootAdress">Address of Pipeline to connect.</param>
        /// <param name="p_protocolFullPath">Full path of the protocol.</param>
        /// <param name="p_session">Session used to connect to Pipeline Pilot</param>
        /// <returns></returns>
        public static List<PipelineProtocolResult> GetPipelineProtocolResults(string p_pipelineRootAdress,
			string p_protocolFullPath, PipelinePilotSession p_session)
        {
			var v_result = new List<PipelineProtocolResult>();
			// An optional leading "Protocols/" is removed: "Protocols/Lab/Assay" becomes
			// "Lab/Assay". The pattern always matches, so group 2 always exists.
			const string v_protocolREstPathPattern = "^(Protocols/)?(.*)$";
			Regex v_regexp = new Regex(v_protocolREstPathPattern);
			var v_match = v_regexp.Match(p_protocolFullPath);
			string v_protocolRESTFulURL = v_match.Groups[2].Value;
			var v_wsdlURI = new Uri(p_pipelineRootAdress + "/auth/p/wservice/" + v_protocolRESTFulURL + "?wsdl");

			var request = WebRequest.Create(v_wsdlURI);
			// 1 minute time-out.
			request.Timeout = 60000;
			request.UseDefaultCredentials = true;
			request.Proxy.Credentials = request.Credentials;

			//If we have a connection, put the header in the request.
			request.Headers.Add("X-Pilot-Session", p_session.SessionID);

			// The response is not disposed separately; only its stream is closed by the using
			// block.
			using (var stream = request.GetResponse().GetResponseStream())
			{
				var description = ServiceDescription.Read(stream);
				var schemas = description.Types.Schemas;
				foreach (XmlSchema serviceSchema in schemas)
				{
					// Every schema must declare an ExecuteResponse element with a sequence;
					// otherwise the casts fail or a null reference is thrown.
					var nqValues = new XmlQualifiedName("ExecuteResponse", serviceSchema.TargetNamespace);
					var elementObj = (XmlSchemaSequence)((XmlSchemaComplexType)((XmlSchemaElement)serviceSchema.Elements[nqValues]).SchemaType).Particle;
					// Each element of the response sequence becomes one result, named and typed as
					// in the schema.
					foreach (XmlSchemaElement elem in elementObj.Items)
					{
						var newResult = new PipelineProtocolResult(elem.Name, elem.SchemaTypeName.Name);
						v_result.Add(newResult);
					}
				}
			}
			return v_result;
		}


    }
}
