/*
 * Read result that adds the number of molecules read.
 */
using System;

namespace Seltezo.MoleculeConverter.Common.Inputs
{
	[Serializable]
	public class ReadMoleculesResult : ResultBase
	{
		public int NumberOfMoleculesRead { get; set; }
	}

}
