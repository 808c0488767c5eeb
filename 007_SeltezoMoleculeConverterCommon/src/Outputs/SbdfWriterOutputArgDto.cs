/*
 * Serializable SBDF writer arguments. The constructor sets WriterType to "SBDF" and creates empty
 * ColumnsExcluded and ExtraCharactersToEscape lists, so both start non-null. Every Generate flag,
 * FromSdf and WithComputedProperties start false.
 */
using System;
using System.Collections.Generic;

namespace Seltezo.MoleculeConverter.Common.Outputs
{
	[Serializable]
	public class SbdfWriterOutputArgDto : WriterOutputArgDto, ISbdfWriterOutputArg
	{

		public SbdfWriterOutputArgDto()
			: base()
		{
			WriterType = "SBDF";
			ColumnsExcluded = new List<string>();
			ExtraCharactersToEscape = new List<char>();

		}
		public string SbdfFilePath { get; set; }
		public bool GenerateMolFile { get; set; }
		public bool GenerateSmiles { get; set; }
		public bool GenerateInChi { get; set; }
		public bool GeneratePng { get; set; }
		public List<string> ColumnsExcluded { get; set; }
		public bool FromSdf { get; set; }
		public List<char> ExtraCharactersToEscape { get; set; }
	}
}
