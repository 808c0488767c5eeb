/*
 * Serializable SBDF reader arguments. The constructor presets ReaderType to "SBDF" and leaves the
 * file path and molecule column null until set.
 */
using System;

namespace Seltezo.MoleculeConverter.Common.Inputs
{
	[Serializable]
	public class SbdfReaderInputArgDto : ReaderInputArgDto, ISbdfReaderInputArg
	{

		public SbdfReaderInputArgDto()
			: base()
		{
			ReaderType = "SBDF";
		}

		public string SbdfFilePath { get; set; }
		public string MoleculeColumnName { get; set; }
	}
}
