/*
 * Registers a calculated-column function that returns real numbers produced by a remote protocol
 * via the shared PipelinePilotMethodProcessor. It declares a protocol path string plus
 * ParameterCount arguments of any type, and passes the builder, arguments, the Real result type
 * and the accepted SBDF numeric types to the processor.
 */
using System.Collections.Generic;
using System.Web.Services;
using Seltezo.DataFunction.Web.PipelineDataFunction;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Columns;
using Spotfire.Dxp.Data.Computations;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.DataFunctionCore.Method
{
    public sealed class PipelinePilotNumericMethod : CustomColumnMethod<double>
    {
        /// <summary>
        /// Number of arguments following the protocol path; set once in the constructor.
        /// </summary>
        private int ParameterCount { get; set; }

        private PipelinePilotMethodProcessor Processor { get; set; }
        private static readonly string MethodDescription = "Executes a Pipeline Pilot protocol expecting a numerical result. The first argument is the path to the protocol to execute, the following arguments are, in order, the parameters needed for the protocol. \r\n\r\nExample: \r\nexecuteProtocol_Numeric('Protocols/Seltezo/Spotfire Enabled Protocols/Calculated Columns/Calculate', [Structure <MOLFILE>], 'ALogP')";
        private static readonly string MethodDisplayName = "executeProtocol_Numeric";
        private static readonly string MethodSection = "Pipeline Pilot functions";
        private static readonly DataType ResultingDataType = DataType.Real;
        /// <summary>
        /// Any of these five SBDF numeric types passes the column type check; values are still kept
        /// only if they are double at read time, others become invalid items.
        /// </summary>
        private static readonly List<SbdfValueType> ExpectedSbdfValueTypes = new List<SbdfValueType>(new[] { SbdfValueType.Decimal, SbdfValueType.Double, SbdfValueType.Float, SbdfValueType.Int, SbdfValueType.Long });
        private static log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(PipelinePilotNumericMethod));
        private const string MethodName = "executeProtocol_Numeric";
        private const string Namespace = "Seltezo.ExpressionFunction.Core";

        #region Constructor

        public PipelinePilotNumericMethod(int p_parameterCount, PipelinePilotMethodProcessor p_processor)
            : base(MethodName, Namespace, ResultingDataType, MethodDisplayName, MethodDescription, MethodSection, Util.SeltezoDataFunctionLicense.Functions.SeltezoDataFunctionLicense)
        {
            ParameterCount = p_parameterCount;
            Processor = p_processor;
        }

        #endregion //Constructor

        #region Override Methods

        protected override void CalculateColumnCore(ColumnBuilder<double> p_columnBuilder, int p_rowCount, IList<IDataColumn> p_arguments)
        {
            m_logger.Debug("Start CalculateColumnCore of PipelinePilotNumericMethod");
            // Exceptions from the remote run are handled inside Process, so nothing propagates
            // from here.
            Processor.Process<double>(p_columnBuilder, p_arguments, ResultingDataType, ExpectedSbdfValueTypes);
            m_logger.Debug("End CalculateColumnCore of PipelinePilotNumericMethod");
        }

        protected override void SpecifyArgumentTypesCore(ArgumentTypeList argumentTypes)
        {
            argumentTypes.Add(DataType.String);

            // The description's example, a path then a column and a string, matches ParameterCount
            // 2: String, Undefined, Undefined.
            for (var i = 0; i < ParameterCount; i++)
            {
                argumentTypes.Add(DataType.Undefined); //Any type of column
            }
        }

        #endregion //Override Methods
    }
}
