/*
 * Registers a calculated-column function whose result is a binary column, built by running a
 * remote protocol through the shared PipelinePilotMethodProcessor. The caller passes a protocol
 * path string and then ParameterCount further arguments of any type. CalculateColumnCore hands
 * everything to the processor, which expects an SBDF Binary column back and wraps each returned
 * byte array in a BinaryLargeObject.
 */
using System;
using System.Collections.Generic;
using System.Web.Services;
using Seltezo.DataFunction.Web.PipelineDataFunction;
using Seltezo.DataFunctionCore.Util;
using Newtonsoft.Json;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Columns;
using Spotfire.Dxp.Data.Computations;
using Spotfire.Dxp.Data.Export;
using Spotfire.Dxp.Data.Formats.Sbdf;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataFunctionCore.Method
{
    public class PipelinePilotBinaryMethod : CustomColumnMethod<BinaryLargeObject>
    {
        /// <summary>
        /// Number of protocol arguments after the path, fixed at construction;
        /// SpecifyArgumentTypesCore uses it to declare the function's arity.
        /// </summary>
        private int ParameterCount { get; set; }

        /// <summary>
        /// Shared processor that performs the upload, job run and result reading; its server,
        /// session and application settings govern every call.
        /// </summary>
        private PipelinePilotMethodProcessor Processor { get; set; }
        private static readonly string MethodDescription = "Executes a Pipeline Pilot protocol expecting a binary as a result (either an image or a molecule/SD). The first argument is the complete path to the protocol to execute, the following arguments are, in order, the parameters needed for the protocol. \r\n\r\nExample: \r\nexecuteProtocol_Binary('Protocols/Seltezo/Spotfire Enabled Protocols/Calculated Columns/Strip Salts', [Structure <MOLFILE>])";
        private static readonly string MethodDisplayName = "executeProtocol_Binary";
        private static readonly string MethodSection = "Pipeline Pilot functions";
        private static readonly DataType ResultingDataType = DataType.Binary;
        /// <summary>
        /// Only a Binary result column is accepted; ReadResults rejects any other SBDF type before
        /// reading values.
        /// </summary>
        private static readonly List<SbdfValueType> ExpectedSbdfValueTypes = new List<SbdfValueType>(new[] { SbdfValueType.Binary });
        private static log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(PipelinePilotBinaryMethod));
        private const string MethodName = "executeProtocol_Binary";
        private const string Namespace = "Seltezo.ExpressionFunction.Core";

        #region Constructor

        public PipelinePilotBinaryMethod(int p_parameterCount, PipelinePilotMethodProcessor p_processor)
            : base(MethodName, Namespace, ResultingDataType, MethodDisplayName, MethodDescription, MethodSection, Util.SeltezoDataFunctionLicense.Functions.SeltezoDataFunctionLicense)
        {
            ParameterCount = p_parameterCount;
            Processor = p_processor;
        }

        #endregion //Constructor

        #region Override Methods

        protected override void CalculateColumnCore(ColumnBuilder<BinaryLargeObject> p_columnBuilder, int p_rowCount, IList<IDataColumn> p_arguments)
        {
            m_logger.Debug("Start CalculateColumnCore of PipelinePilotBinaryMethod");
            // Errors are caught and reported inside Process, so this call returns normally and the
            // builder may hold no items.
            Processor.Process<BinaryLargeObject>(p_columnBuilder, p_arguments, ResultingDataType, ExpectedSbdfValueTypes);
            m_logger.Debug("End CalculateColumnCore of PipelinePilotBinaryMethod");
        }

        protected override void SpecifyArgumentTypesCore(ArgumentTypeList argumentTypes)
        {
            // With ParameterCount 2 the declared list is String, Undefined, Undefined: three
            // arguments, the first being the protocol path.
            argumentTypes.Add(DataType.String);

            for (var i = 0; i < ParameterCount; i++)
            {
                argumentTypes.Add(DataType.Undefined); //Any type of column
            }
        }

        #endregion //Override Methods
    }
}
