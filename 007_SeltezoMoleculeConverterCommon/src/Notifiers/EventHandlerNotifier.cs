using System;
using Seltezo.MoleculeConverter.Common.Notifiers;

namespace Seltezo.MoleculeConverter.Common
{
	/// <summary>
	/// Hands every notification to the given handler until it is disposed.
	/// </summary>
	public class EventHandlerNotifier : NotifierBase, IDisposable
	{
		private readonly EventHandler<NotificationEventArg> _handler;

		public EventHandlerNotifier(EventHandler<NotificationEventArg> handler)
		{
			_handler = handler;
			NotificationDone += _handler;
		}

		public void Dispose()
		{
			NotificationDone -= _handler;
		}
	}
}
