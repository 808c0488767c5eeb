using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.scitegic.proxy;
using Spotfire.Dxp.Data;

namespace Seltezo.DataFunctionCore
{
	/// <summary>
	/// Wraps one job of the pipeline client and holds it for its whole life; every member reads or
	/// acts on that job.
	/// </summary>
	public class PipelineJob
	{
		#region Properties
		/// <summary>
		/// Job ID attached to this pipeline job.
		/// </summary>
		public String JobID
		{
			get { return m_job.GetJobId(); }
		}

		/// <summary>
		/// Pipeline job status.
		/// </summary>
		public String Status
		{
			get { return m_job.GetStatus().ToString(); }
		}

		#endregion

		private Job m_job;

		public PipelineJob(Job p_job)
		{
			m_job = p_job;
		}

		#region Methods

		/// <summary>
		/// Set a parameter value (advanced parameter).
		/// </summary>
		/// <param name="p_parameterName"></param>
		/// <param name="p_value"></param>
		public void SetParameter(string p_parameterName, string p_value)
		{
			m_job.SetInputValue(p_parameterName, p_value);
		}

		/// <summary>
		/// Set the values of a parameter (non-advanced parameter).
		/// </summary>
		/// <param name="p_parameterName"></param>
		/// <param name="p_valueList"></param>
		public void SetParameter(string p_parameterName, List<string> p_valueList)
		{
			m_job.SetInputValue(p_parameterName, p_valueList.ToArray());
		}

		/// <summary>
		/// Run the job.
		/// </summary>
		/// <returns>A string with an error message. If the run is OK, the returned value is null.</returns>
		public string Run()
		{
			// The first run uses the protocol name as given; if the server rejects it, a second
			// run is tried with the name prefixed by the configured root folder.
			try
			{
				m_job.run();
			}
			catch (PipelinePilotException)
			{
				// This changes the job's protocol name for good, so a failing second run reports
				// the prefixed name. With RootFolder "Lab" and protocol "Assay", the retry runs
				// "Lab/Assay".
				m_job.ProtocolName = Util.Kernel.RootFolder + @"/" + m_job.ProtocolName;
				try
				{
					m_job.run();
				}
				catch (PipelinePilotException e2)
				{
					// Only the second failure becomes a returned message; the first exception is
					// dropped.
					return "Run failed for protocol : " + m_job.ProtocolName + "." + Environment.NewLine
						+ "Error message : " + e2.Message;
				}
			}

			return null;
		}

		/// <summary>
		/// Check if the job has finished.
		/// </summary>
		/// <returns></returns>
		public bool IsRunning()
		{
			// Running means the status has no exit status yet; IsError is only meaningful once
			// this returns false.
			return !m_job.GetStatus().ExitStatus;
		}

		/// <summary>
		/// Check if the job returned (or not) an error.
		/// </summary>
		/// <returns></returns>
		public bool IsError()
		{
			return m_job.GetStatus().IsError();
		}

		/// <summary>
		/// Collect the messages returned by the job.
		/// </summary>
		/// <returns></returns>
		public string GetErrorMessage()
		{
			// With no messages a fixed text is returned. An empty, non-null list would make
			// Aggregate throw.
			if (m_job.ErrorMessages == null)
			{
				return "No error message found";
			}
			// Messages are joined one per line, in the order the job holds them.
			return m_job.ErrorMessages.Aggregate((p_first, p_second) => p_first + Environment.NewLine + p_second);
		}

		/// <summary>
		/// Get the stream of a result.
		/// </summary>
		/// <param name="p_outResultFormat">Format of the result</param>
		/// <param name="p_tableName">Name of the result</param>
		/// <returns></returns>
		public Stream GetResultStream(out ResultFormat p_outResultFormat,
			string p_tableName, PipelineClient p_pipelineClient)
		{
			string v_resultUri;
			// The default prefix means no named table was asked for, so the first sbdf or stdf
			// result is used instead.
			if (p_tableName.Equals(PipelineProtocolResult.DEFAULT_FILENAME_PREFIX))
			{
				v_resultUri = GetFirstResultURI();
			}
			else
			{
				v_resultUri = GetResultUriByName(p_tableName);
			}

			// The format is decided from the URI extension alone: anything not ending in .stdf,
			// ignoring case, is read as SBDF.
			if (v_resultUri.EndsWith(@".stdf", StringComparison.OrdinalIgnoreCase))
			{
				p_outResultFormat = ResultFormat.STDF;
			}
			else
			{
				p_outResultFormat = ResultFormat.SBDF;
			}
			return Util.Kernel.CreateStreamFromFile(v_resultUri, p_pipelineClient);
		}

		/// <summary>
		/// Get the result uri (name ended by .sbdf.)
		/// </summary>
		/// <param name="p_tableName"></param>
		/// <returns></returns>
		private string GetResultUriByName(string p_tableName)
		{
			string v_result = "";
			// A named lookup matches only "<name>.sbdf" exactly and case-sensitively against the
			// file name, so a named STDF result is never found here.
			string v_fileToSearch = p_tableName + ".sbdf";
			JobResult v_pipelineResult = m_job.GetJobResults2(false);
			foreach (string v_resultUri in v_pipelineResult.ResultFiles)
			{
				String outValue = Uri.UnescapeDataString(v_resultUri).Replace(" ", "-");
				if (Path.GetFileName(outValue).Equals(v_fileToSearch))
				{
					v_result = v_resultUri;
					break;
				}
			}
			// A missing file throws instead of returning an empty URI.
			if (string.IsNullOrEmpty(v_result))
			{
				throw new Exception("File '" + v_fileToSearch + "' for table '" + p_tableName
					+ "' was not found in pipeline pilot job results");
			}
			return v_result;
		}

		/// <summary>
		/// Get the first result URI.
		/// </summary>
		/// <returns></returns>
		public string GetFirstResultURI()
		{
			JobResult v_pipelineResult = m_job.GetJobResults2(false);
			string v_result = null;
			// The first file ending in .sbdf or .stdf, ignoring case, wins; other result files are
			// skipped.
			if (v_pipelineResult.ResultFiles != null && v_pipelineResult.ResultFiles.Length > 0)
			{
				//Find the result URI finished by sbdf or stdf.
				foreach (string v_resultUri in v_pipelineResult.ResultFiles)
				{
					if (v_resultUri.EndsWith(@".sbdf", StringComparison.OrdinalIgnoreCase)
						|| v_resultUri.EndsWith(@".stdf", StringComparison.OrdinalIgnoreCase))
					{
						v_result = v_resultUri;
						break;
					}
				}
			}
			if (v_result == null)
			{
				throw new DataFunctionException("No SBDF file have been generated for this job : " + m_job.GetJobId());
			}
			return v_result;
		}

		/// <summary>
		/// Get the result data for a GlobalResultsMap result.
		/// </summary>
		/// <param name="p_resultName"></param>
		/// <returns></returns>
		public List<string> GetResultData(string p_resultName)
		{
			// Throws if the name is absent from the map; a value that is not a string array
			// becomes null, and the List constructor then throws.
			return new List<string>(m_job.GetJobResults2(false).GlobalResultsMap[p_resultName] as string[]);
		}

		/// <summary>
		/// Remove the job.
		/// </summary>
		public void ReleaseJob()
		{
			m_job.ReleaseJob();
		}

		#endregion
	}
}
