/*
 * Serializable base reader arguments; subclasses preset ReaderType in their constructors.
 */
using System;

namespace Seltezo.MoleculeConverter.Common.Inputs
{
	[Serializable]
	public class ReaderInputArgDto : IReaderInputArg
	{
		public string ReaderType { get; set; }
	}
}
