/*
 * Serializable base writer arguments; subclasses preset WriterType in their constructors.
 */
using System;

namespace Seltezo.MoleculeConverter.Common.Outputs
{
	[Serializable]
	public class WriterOutputArgDto : IWriterOutputArg
	{
		public string WriterType { get; set; }
		public bool WithComputedProperties { get; set; }
	}
}
