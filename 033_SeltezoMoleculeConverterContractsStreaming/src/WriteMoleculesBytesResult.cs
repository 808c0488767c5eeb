/*
 * Extends the write result with the written molecules as bytes, their length and their MIME
 * content type.
 */
using System;
using Seltezo.MoleculeConverter.Common.Outputs;

namespace Seltezo.MoleculeConverter.Contracts.Streaming
{
	[Serializable]
	public class WriteMoleculesBytesResult : WriteMoleculesResult
	{
		public byte[] Payload { get; set; }
		public long PayloadLength { get; set; }
		public string ContentType { get; set; }
	}
}
