using System;
using System.Collections.Generic;
using System.Linq;
using Spotfire.Dxp.Data.DataFunctions;
using Spotfire.Dxp.Data;

namespace Seltezo.DataFunctionCore.Util
{
    /// <summary>
    /// Used to convert a pipeline pilot protocol parameter to a spotfire parameter
    /// and inversely to send the parameter to pipeline pilot.
    /// </summary>
    public class DataFunctionInputParameter
    {
        #region Public Properties
        public string Name 
        {
            get { return m_spotfireParameter.DisplayName; }
        }
        public IList<Spotfire.Dxp.Data.DataType> AllowedDataType
        {
            get { return m_spotfireParameter.AllowedDataTypes; }
        }
        public ParameterType ParameterType { get; private set; }
        public string Description 
        {
            get { return m_spotfireParameter.Description; }
        }
		public bool Optional
		{
			get { return m_spotfireParameter.IsOptional; }
		}
        #endregion
        #region Private Members
        private InputParameterBuilder m_spotfireParameter;
        #endregion

        /// <summary>
        /// Constructor from a pipeline pilot protocol parameter.
        /// </summary>
        /// <param name="p_protocolParam"></param>
        public DataFunctionInputParameter(PipelineProtocolParameter p_protocolParam)
        {
            // Type matching ignores case; "BoolType" and "booltype" map alike.
            string p_protocolParamType = p_protocolParam.Type.ToLower();
            DataType v_dataType = null;
            switch (p_protocolParamType)
            {   //Create the parameter depending on the protocol parameter type.
                case "booltype":
                    v_dataType = DataType.Boolean;
                    break;
                // URL types become Table inputs with no data type added, so no allowed type is
                // restricted.
                case "destinationurltype":
                case "urltype":
                    ParameterType = ParameterType.Table;
                    break;
				case "doubletype":
					v_dataType = DataType.Real;
					break;
				case "longtype":
					v_dataType = DataType.LongInteger;
					break;
                case "texttype":
                case "stringtype":
			    case "directorytype":
				case "expressiontype":
				case "passwordtype":
					v_dataType = DataType.String;
					break;
				// Group parameters and any unlisted type throw, so one such parameter fails the
				// conversion of the whole protocol.
				case "grouptype":
					throw new DataFunctionException("Parameter " + p_protocolParam.Name + " of type group can not be handled by data function");
                default:
                    throw new DataFunctionException("Unknown parameter type for " + p_protocolParam.Name + " : "
                        + p_protocolParam.Type);
            }

            //Set the parameter type (if it has not been set by the data type itself)
            if (ParameterType != ParameterType.Table)
            {
                //The parameter is multiple (List) if the pipeline pilot parameter is multiple.
                if (p_protocolParam.MultipleSelect)
                {
                    ParameterType = ParameterType.Column;
                }
                else
                {
                    ParameterType = ParameterType.Value;
                }
            }
            //Instanciate the Spotfire parameter.
            m_spotfireParameter = new InputParameterBuilder(p_protocolParam.Name, ParameterType);
            // The display name always equals the protocol parameter name, which is also used as
            // the parameter name.
            m_spotfireParameter.DisplayName = p_protocolParam.Name;
            // Optional is the inverse of Required on the server.
            m_spotfireParameter.IsOptional = !p_protocolParam.Required;
            if (!string.IsNullOrEmpty(p_protocolParam.Help))
            {
                m_spotfireParameter.Description = p_protocolParam.Help;
            }
            if (v_dataType != null)
            {
                m_spotfireParameter.AddAllowedDataType(v_dataType);
            }
        }

        /// <summary>
        /// Constructor from a dataFunction parameter.
        /// </summary>
        /// <param name="p_dataFunctionParam"></param>
        public DataFunctionInputParameter(InputParameter p_dataFunctionParam)
        {
            m_spotfireParameter = new InputParameterBuilder(p_dataFunctionParam);
        }

        /// <summary>
        /// Build the output parameter of this helper.
        /// </summary>
        /// <returns></returns>
        public InputParameter Build()
        {
            return m_spotfireParameter.Build();
        }
    }
}
