/*
 * Registers a calculated-column function returning strings computed by a remote protocol through
 * the shared PipelinePilotMethodProcessor. Arguments are a protocol path string followed by
 * ParameterCount columns of any type; the processor requires the returned SBDF table to hold a
 * single String column and copies its values into the builder, marking non-string or null values
 * invalid.
 */
using System;
using System.Collections.Generic;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data.Columns;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Computations;
using Spotfire.Dxp.Data.Formats.Sbdf;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Data.Export;
using Seltezo.DataFunctionCore.Util;
using System.Web.Services;
using Seltezo.DataFunction.Web.PipelineDataFunction;
using Newtonsoft.Json;

namespace Seltezo.DataFunctionCore.Method
{
    public class PipelinePilotStringMethod : CustomColumnMethod<String>
    {
        /// <summary>
        /// Arity beyond the path, fixed at construction and read by SpecifyArgumentTypesCore.
        /// </summary>
        private int ParameterCount { get; set; }

        /// <summary>
        /// Processor instance shared with the caller; its login and application settings apply to
        /// every calculation.
        /// </summary>
        private PipelinePilotMethodProcessor Processor { get; set; }
        private static readonly string MethodDescription = "Executes a Pipeline Pilot protocol expecting a string as a result. The first argument is the complete path to the protocol to execute, the following arguments are, in order, the parameters needed for the protocol. \r\n\r\nExample: \r\nexecuteProtocol_String('Protocols/Seltezo/Spotfire Enabled Protocols/Calculated Columns/Get Canonical Smiles', [Structure <MOLFILE>])";
        private static readonly string MethodDisplayName = "executeProtocol_String";
        private static readonly string MethodSection = "Pipeline Pilot functions";
        private static readonly DataType ResultingDataType = DataType.String;
        private static readonly List<SbdfValueType> ExpectedSbdfValueTypes = new List<SbdfValueType>(new[] { SbdfValueType.String });
        private static log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(PipelinePilotStringMethod));
        private const string MethodName = "executeProtocol_String";
        private const string Namespace = "Seltezo.ExpressionFunction.Core";

        #region Constructor

        /// <summary>
        /// The processor is stored by reference, so later changes to its settings affect this
        /// function.
        /// </summary>
        public PipelinePilotStringMethod(int p_parameterCount, PipelinePilotMethodProcessor p_processor)
            : base(MethodName, Namespace, ResultingDataType, MethodDisplayName, MethodDescription, MethodSection, Util.SeltezoDataFunctionLicense.Functions.SeltezoDataFunctionLicense)
        {
            ParameterCount = p_parameterCount;
            Processor = p_processor;
        }

        #endregion //Constructor

        #region Override Methods

        protected override void CalculateColumnCore(ColumnBuilder<string> p_columnBuilder, int p_rowCount, IList<IDataColumn> p_arguments)
        {
            m_logger.Debug("Start CalculateColumnCore of PipelinePilotStringMethod");
            // T is inferred as string from the builder; errors are caught and reported within
            // Process rather than thrown here.
            Processor.Process(p_columnBuilder, p_arguments, ResultingDataType, ExpectedSbdfValueTypes);
            m_logger.Debug("End CalculateColumnCore of PipelinePilotStringMethod");
        }

        protected override void SpecifyArgumentTypesCore(ArgumentTypeList argumentTypes)
        {
            // The path must be a String argument; with ParameterCount 1 the full list is String,
            // Undefined.
            argumentTypes.Add(DataType.String);

            for (var i = 0; i < ParameterCount; i++)
            {
                argumentTypes.Add(DataType.Undefined); //Any type of column
            }
        }

        #endregion //Override Methods
    }
}
