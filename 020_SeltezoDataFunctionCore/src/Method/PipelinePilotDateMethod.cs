/*
 * Registers a calculated-column function that returns DateTime values computed by a remote
 * protocol through the shared PipelinePilotMethodProcessor. Its arguments are a protocol path
 * string followed by ParameterCount columns of any type, and the processor accepts an SBDF Date or
 * DateTime result column.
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
    public class PipelinePilotDateMethod : CustomColumnMethod<System.DateTime>
    {
        /// <summary>
        /// Count of protocol arguments after the path; fixed when the function is constructed.
        /// </summary>
        private int ParameterCount { get; set; }

        private PipelinePilotMethodProcessor Processor { get; set; }
        private static readonly string MethodDescription = "Executes a Pipeline Pilot protocol expecting a date time result. The first argument is the path to the protocol to execute, the following arguments are, in order, the parameters needed for the protocol. \r\n\r\nExample: \r\nexecuteProtocol_DateTime('Protocols/path/to/the/protocol', [Column], arg1, arg2, [...])";
        private static readonly string MethodDisplayName = "executeProtocol_DateTime";
        private static readonly string MethodSection = "Pipeline Pilot functions";
        private static readonly DataType ResultingDataType = DataType.DateTime;
        /// <summary>
        /// Both SBDF date kinds pass the type check; values that are not DateTime at read time
        /// become invalid items.
        /// </summary>
        private static readonly List<SbdfValueType> ExpectedSbdfValueTypes = new List<SbdfValueType>(new[] { SbdfValueType.Date, SbdfValueType.DateTime });
        private static log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(PipelinePilotDateMethod));
        private const string MethodName = "executeProtocol_DateTime";
        private const string Namespace = "Seltezo.ExpressionFunction.Core";

        #region Constructor

        /// <summary>
        /// ParameterCount sets the arity; the processor instance is kept and used for every
        /// calculation.
        /// </summary>
        public PipelinePilotDateMethod(int p_parameterCount, PipelinePilotMethodProcessor p_processor)
            : base(MethodName, Namespace, ResultingDataType, MethodDisplayName, MethodDescription, MethodSection, Util.SeltezoDataFunctionLicense.Functions.SeltezoDataFunctionLicense)
        {
            ParameterCount = p_parameterCount;
            Processor = p_processor;
        }

        #endregion //Constructor

        #region Override Methods

        protected override void CalculateColumnCore(ColumnBuilder<System.DateTime> p_columnBuilder, int p_rowCount, IList<IDataColumn> p_arguments)
        {
            m_logger.Debug("Start CalculateColumnCore of PipelinePilotNumericMethod");
            // Process catches its own exceptions and reports them, so a failed run leaves the
            // builder without the expected values rather than throwing here.
            Processor.Process<System.DateTime>(p_columnBuilder, p_arguments, ResultingDataType, ExpectedSbdfValueTypes);
            m_logger.Debug("End CalculateColumnCore of PipelinePilotNumericMethod");
        }

        protected override void SpecifyArgumentTypesCore(ArgumentTypeList argumentTypes)
        {
            // The protocol path comes first; each of the following ParameterCount slots takes any
            // column type, e.g. 1 gives String, Undefined.
            argumentTypes.Add(DataType.String);

            for (var i = 0; i < ParameterCount; i++)
            {
                argumentTypes.Add(DataType.Undefined); //Any type of column
            }
        }

        #endregion //Override Methods
    }
}
