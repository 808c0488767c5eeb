/*
 * Contract for a disposable conversion process that reads or writes molecules, either as a Task or
 * synchronously. Each call is bounded by a timeout that defaults to 6*60*1000 = 360000. The sync
 * variants take optional notification and progress handlers for that call. SubscribeToProgress and
 * SubscribeToNotification attach handlers separately, and CustomLogger can be replaced through its
 * setter.
 */
using System;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;

namespace Seltezo.MoleculeConverter.Common
{
	public interface IMoleculeConverterProcess: IDisposable
	{
		Task<WriteMoleculesResult> WriteMolecules(int timeout=6*60*1000);
		Task<ReadMoleculesResult> ReadMolecules(int timeout=6*60*1000);
		WriteMoleculesResult WriteMoleculesSync(int timeout=6*60*1000, EventHandler<NotificationEventArg> notificationHandler=null, EventHandler<ProgressEventArg> progressHandler=null);
		ReadMoleculesResult ReadMoleculesSync(int timeout=6*60*1000, EventHandler<NotificationEventArg> notificationHandler=null, EventHandler<ProgressEventArg> progressHandler=null);
		void SubscribeToProgress(EventHandler<ProgressEventArg> onProgress);
		void SubscribeToNotification(EventHandler<NotificationEventArg> onNotification);
		ICustomLogger CustomLogger { get; set; }
	}
}
