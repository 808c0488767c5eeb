/*
 * Writer argument contracts for SBDF and SDF output. The SBDF contract picks which extra
 * representations to generate and which columns to exclude; the SDF contract inherits its path and
 * escape list from ISdfArg.
 */
using System.Collections.Generic;

namespace Seltezo.MoleculeConverter.Common.Outputs
{
	public interface ISbdfWriterOutputArg : IWriterOutputArg
	{
		string SbdfFilePath { get; set; }
		bool GenerateMolFile { get; set; }
		bool GenerateSmiles { get; set; }
		bool GenerateInChi { get; set; }
		bool GeneratePng { get; set; }
		List<string> ColumnsExcluded { get; set; }
		bool FromSdf { get; set; }
		List<char> ExtraCharactersToEscape { get; set; }
	}

	public interface ISdfWriterOutputArg : IWriterOutputArg, ISdfArg
	{
		bool FromSdf { get; set; }
		bool UseV2000 { get; set; }
		List<string> KnownProperties { get; set; }
	}
}
