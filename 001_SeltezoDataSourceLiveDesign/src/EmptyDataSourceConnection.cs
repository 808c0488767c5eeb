/*
 * Connection that answers every query with an EmptyDataRowReader. LiveDesignDataSource.ConnectCore
 * returns it when the license check fails, so the import yields an empty table instead of an
 * error.
 */
using System;
using System.Collections.Generic;
using Seltezo.DataSource.LiveDesign.Models;
using Spotfire.Dxp.Data;

namespace Seltezo.DataSource.LiveDesign
{
	public class EmptyDataSourceConnection : DataSourceConnection
	{
		public EmptyDataSourceConnection(Spotfire.Dxp.Data.DataSource dataSource, IServiceProvider serviceProvider)
			: base(dataSource, serviceProvider)
		{ }

		/// <summary>
		/// The prompt mode and model list are accepted but neither stored nor used.
		/// </summary>
		public EmptyDataSourceConnection(LiveDesignDataSource liveDesignDataSource, IServiceProvider serviceProvider, DataSourcePromptMode promptMode, List<LiveDesignDataSourceModel> liveDesignDataSourcePromptModels)
			: base(liveDesignDataSource, serviceProvider)
		{

		}

		protected override DataRowReader ExecuteQueryCore2()
			=> new EmptyDataRowReader();
	}
}
