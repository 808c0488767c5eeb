/*
 * Shared by SDF reader and writer arguments: file path and extra escape characters.
 */
using System.Collections.Generic;

namespace Seltezo.MoleculeConverter.Common
{
	public interface ISdfArg
	{
		string SdfFilePath { get; set; }
		List<char> ExtraCharactersToEscape { get; set; }
	}
}
