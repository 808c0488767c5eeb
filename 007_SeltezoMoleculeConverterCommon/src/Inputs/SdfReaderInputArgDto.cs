/*
 * Serializable SDF reader arguments. The constructor presets ReaderType to "SDF" and creates an
 * empty escape list, so ExtraCharactersToEscape starts non-null.
 */
using System;
using System.Collections.Generic;

namespace Seltezo.MoleculeConverter.Common.Inputs
{
	[Serializable]
	public class SdfReaderInputArgDto : ReaderInputArgDto, ISdfReaderInputArg, ISdfArg
	{
		public SdfReaderInputArgDto() : base()
		{
			ReaderType = "SDF";
			ExtraCharactersToEscape = new List<char>();
		}

		public string SdfFilePath { get; set; }
		public List<char> ExtraCharactersToEscape { get; set; }
	}
}
