/*
 * Maps a protocol result to a Spotfire output parameter and later turns the finished job's result
 * into rows for it. The first constructor picks a table, column or value shape and a Spotfire data
 * type from the result's name and type string, and stores the data type name in the parameter
 * settings. The second constructor rebuilds the same object from a saved OutputParameter by
 * reading that setting back. MakeDataRowReader then uses Name, ParameterType and DataType to read
 * either a result file or a list of parsed values from the job.
 */
using System.Collections.Generic;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.DataFunctions;
using System.Globalization;
using Spotfire.Dxp.Data.Import;
using System.Linq;

namespace Seltezo.DataFunctionCore.Util
{
    /// <summary>
    /// Used to convert a pipeline pilot protocol parameter to a spotfire parameter
    /// and inversely to send the parameter to pipeline pilot.
    /// </summary>
    public class DataFunctionOutputParameter
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return m_spotfireParameter.Name; }
        }

        /// <summary>
        /// Parameter type.
        /// </summary>
        public ParameterType ParameterType
        {
            get { return m_spotfireParameter.ParameterType; }
        }

        /// <summary>
        /// Description.
        /// </summary>
        public string Description
        {
            get { return m_spotfireParameter.Description; }
        }

        /// <summary>
        /// The data type.
        /// </summary>
        public DataType DataType { get; private set; }

        private OutputParameterBuilder m_spotfireParameter;

		/// <summary>
		/// Settings key that carries the data type from this object into the built OutputParameter
		/// and back through the second constructor.
		/// </summary>
		private const string m_dataTypeSettingName = "DataType";

		public DataFunctionOutputParameter(PipelineProtocolResult p_protocolResult)
		{
		    ParameterType v_paramType;
            // The shape comes from the result. A name of exactly "resultFiles", or a name ending
            // in .sbdf (which PipelineProtocolResult turns into FILENAME_TYPE), gives a table. A
            // type ending in "Array", such as "doubleArray", gives a column, and anything else
            // gives a single value.
            if (p_protocolResult.Name.Equals("resultFiles") || p_protocolResult.Type.Equals(PipelineProtocolResult.FILENAME_TYPE))
            {   //If the result is named resultFiles or has a filename type, it is a Spotfire table.
                v_paramType = ParameterType.Table;
            }
            else if (p_protocolResult.Type.EndsWith("Array"))
		    {
                v_paramType = ParameterType.Column;
		    }
            else
            {
                v_paramType = ParameterType.Value;
            }
            m_spotfireParameter = new OutputParameterBuilder(p_protocolResult.Name, v_paramType);
            if (v_paramType == ParameterType.Table)
		    {
                // Table parameters are renamed to the file prefix, so "Hits.sbdf" becomes "Hits"
                // and "resultFiles" becomes "OutputTable"; MakeDataRowReader relies on this name
                // to find the result file.
                m_spotfireParameter.Name = p_protocolResult.GetFilenamePrefix();
                m_spotfireParameter.DisplayName = m_spotfireParameter.Name;
                m_spotfireParameter.Description = "Table with data function results.";
		    }

            // The data type comes from prefix checks on the type string: "intArray" gives
            // LongInteger and "doubleArray" gives Real, while FILENAME_TYPE and unmatched types
            // fall back to String.
            if (p_protocolResult.Type.StartsWith("string"))
            {
                DataType = DataType.String;
            }
            else if (p_protocolResult.Type.StartsWith("int"))
            {
                DataType = DataType.LongInteger;
            }
            else if (p_protocolResult.Type.StartsWith("double"))
            {
                DataType = DataType.Real;
            }
            else if (p_protocolResult.Type.StartsWith("boolean"))
            {
                DataType = DataType.Boolean;
            }
            else
            {
                DataType = DataType.String;
            }
	        m_spotfireParameter.Settings.Add(m_dataTypeSettingName, DataType.Name);
        }

        /// <summary>
        /// Constructor from a dataFunction parameter.
        /// </summary>
        /// <param name="p_dataFunctionParam"></param>
        public DataFunctionOutputParameter(OutputParameter p_dataFunctionParam)
        {
            m_spotfireParameter = new OutputParameterBuilder(p_dataFunctionParam);
            string v_dataTypeString;
            if (m_spotfireParameter.Settings.TryGetValue(m_dataTypeSettingName, out v_dataTypeString))
            {
				DataType = DataType.FromName(v_dataTypeString);
            }
            else
			{
				DataType = DataType.String;
			}
        }

        /// <summary>
        /// Build the output parameter to use it as OutputParameter in .NET API.
        /// </summary>
        /// <returns></returns>
        public OutputParameter Build()
        {
            return m_spotfireParameter.Build();
        }

		/// <summary>
		/// Make a data row reader depending on the result of a pipeline pilot job.
		/// </summary>
		/// <param name="p_pipelineJob"></param>
		/// <param name="p_provider"></param>
		/// <returns></returns>
		public DataRowReader MakeDataRowReader(PipelineJob p_pipelineJob, DataManager p_provider, PipelineClient p_pipelineClient)
		{
			DataRowReader v_rowReader;
            // Create an SBDF data source.
            if (ParameterType == ParameterType.Table)
			{
			    ResultFormat v_resultFormat;
			    // For a table, the name "OutputTable" takes the job's first .sbdf or .stdf file,
			    // and any other name looks for name + ".sbdf". A .stdf file is read as STDF and
			    // anything else as SBDF.
			    using (var v_fileStream = p_pipelineJob.GetResultStream(out v_resultFormat, m_spotfireParameter.Name, p_pipelineClient))
			    {
			        FileDataSource v_dataSource;
			        if (v_resultFormat == ResultFormat.SBDF)
			        {
			            v_dataSource = new SbdfFileDataSource(v_fileStream);
			        }
			        else
			        {
			            v_dataSource = new StdfFileDataSource(v_fileStream);
			        }
			        v_rowReader = v_dataSource.Connect(p_provider, DataSourcePromptMode.None).ExecuteQuery2();
			    }
			}
			else
			{
                // Non-table results come as strings from the job's global results map under this
                // parameter's name. Each string is parsed to the column type, so one unparsable
                // entry throws and no reader is returned.
                List<string> v_result = p_pipelineJob.GetResultData(m_spotfireParameter.Name);
			    if (DataType == DataType.Real)
			    {
			        // Reals are parsed with the invariant culture, so "3.5" works under any
			        // machine locale. The long parse uses the current culture, and bool.Parse
			        // accepts "true" or "False".
			        var v_resultList = v_result.Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToList();
			        v_rowReader = new ResultDataRowReader<double>(m_spotfireParameter.Name, DataType, v_resultList);
			    }
			    else if (DataType == DataType.LongInteger)
			    {
			        var v_resultList = v_result.Select(x => long.Parse(x)).ToList();
			        v_rowReader = new ResultDataRowReader<long>(m_spotfireParameter.Name, DataType, v_resultList);
			    }
			    else if (DataType == DataType.Boolean)
			    {
                    var v_resultList = v_result.Select(x => bool.Parse(x)).ToList();
			        v_rowReader = new ResultDataRowReader<bool>(m_spotfireParameter.Name, DataType, v_resultList);
			    }
			    else
			    {
			        v_rowReader = new ResultDataRowReader<string>(m_spotfireParameter.Name, DataType, v_result);
			    }
			}

			return v_rowReader;
		}
	}
}
