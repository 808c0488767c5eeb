/*
 * Row reader with no columns and no rows, so any import through it produces an empty table.
 */
using System.Collections.Generic;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;

namespace Seltezo.DataSource.LiveDesign
{
	public class EmptyDataRowReader : CustomDataRowReader
	{
		protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
		{
			// Specify the columns in the data set.
			return new List<DataRowReaderColumn>();
		}

		protected override ResultProperties GetResultPropertiesCore()
		{
			return new ResultProperties();
		}

		protected override bool MoveNextCore()
		{
			// Returning false at once means no first row is ever reached, and ResetCore has
			// nothing to rewind.
			return false;
		}

		protected override void ResetCore()
		{
		}
	}
}
