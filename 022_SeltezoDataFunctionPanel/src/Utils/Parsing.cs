/*
 * Normalises description text to a non-null string no longer than 1000 characters.
 */
using System;

namespace Seltezo.DataFunctionPanel.Utils
{
	public class Parsing
	{
		const Int32 DESCRIPTION_MAX_CHARS = 1000;
		/// <summary>
		/// Null becomes "". A 1500-character text keeps its first 1000 characters, and shorter text
		/// is returned as is.
		/// </summary>
		public static string ParseDescription(string description) 
		{
			if (description == null)
			{
				description = "";
			}
			else if (description.Length > DESCRIPTION_MAX_CHARS)
			{
				description = description.Substring(0, DESCRIPTION_MAX_CHARS);
			}
			return description;
		}
	}
}
