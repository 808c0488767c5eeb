/*
 * Job record holding an id, a status and log lines. Its two result properties are private, so only
 * code inside this class can read or set them.
 */
using System.Collections.Generic;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;

namespace Seltezo.MoleculeConverter.Common.Server
{
	public class MoleculeConverterJobDto
	{
		public string Id { get; set; }
		public MoleculeConverterJobStatus Status { get; set; }
		public List<string> Logs { get; set; }
		private ReadMoleculesResult ReadMoleculesResult { get; set; }
		private WriteMoleculesResult WriteMoleculesResult { get; set; }

	}
}
