/*
 * Serializable SDF writer arguments. The constructor sets WriterType to "SDF" and creates an empty
 * escape list, while KnownProperties is explicitly left null rather than empty.
 */
using System;
using System.Collections.Generic;

namespace Seltezo.MoleculeConverter.Common.Outputs
{
	[Serializable]
	public class SdfWriterOutputArgDto : WriterOutputArgDto, ISdfWriterOutputArg
	{
		public SdfWriterOutputArgDto()
			: base()
		{
			WriterType = "SDF";
			ExtraCharactersToEscape = new List<char>();
			KnownProperties = null;
		}

		public string SdfFilePath { get; set; }
		public List<char> ExtraCharactersToEscape { get; set; }
		public bool FromSdf { get; set; }
		public bool UseV2000 { get; set; }
		public List<string> KnownProperties { get; set; }
	}
}
