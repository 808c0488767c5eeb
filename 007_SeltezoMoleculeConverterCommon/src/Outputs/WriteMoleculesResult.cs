/*
 * Write result that adds the number of molecules written.
 */
using System;

namespace Seltezo.MoleculeConverter.Common.Outputs
{
	[Serializable]
	public class WriteMoleculesResult : ResultBase
	{
		public int NumberOfMoleculesWritten { get; set; }
	}

}
