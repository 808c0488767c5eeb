using System;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common;

namespace Seltezo.MoleculeConverter.Contracts.Streaming
{
	/// <summary>
	/// A converter that can hand the written molecules back as bytes instead of a file.
	/// </summary>
	public interface IInMemoryMoleculeConverterProcess : IMoleculeConverterProcess
	{
		Task<WriteMoleculesBytesResult> WriteMoleculesToBytes(int timeout = 6 * 60 * 1000);
		WriteMoleculesBytesResult WriteMoleculesToBytesSync(int timeout = 6 * 60 * 1000, EventHandler<NotificationEventArg> notificationHandler = null, EventHandler<ProgressEventArg> progressHandler = null);
	}
}
