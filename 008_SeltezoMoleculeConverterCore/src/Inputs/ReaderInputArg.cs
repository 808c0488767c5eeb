/*
 * Base class for reader arguments that carries the reader type name; TryValidate reports failure
 * unless a subclass overrides it.
 */
using System;
using Seltezo.MoleculeConverter.Common.Inputs;

namespace Seltezo.MoleculeConverter.Core.Inputs
{
	public class ReaderInputArg : IReaderInputArg
	{
		public string ReaderType { get; set; }
		public virtual bool TryValidate(out Exception ex)
		{
			ex = new NotImplementedException("Method must be overriden in derived class");
			return false;
		}
	}
}
