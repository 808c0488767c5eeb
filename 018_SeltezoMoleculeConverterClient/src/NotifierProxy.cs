/*
 * Forwards progress and notification calls to its own events, raising each only when it has
 * subscribers.
 */
using System;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Notifiers;

namespace Seltezo.MoleculeConverter.Client
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets code in another application domain call the instance
    /// by reference.
    /// </summary>
    [Serializable]
    public class NotifierProxy : MarshalByRefObject
    {
        public NotifierProxy()
        {

        }

        public void ExecuteOnProgress(Object sender, ProgressEventArg arg)
        {
            OnProgress?.Invoke(sender, arg);
        }

        public void ExecuteOnNotification(Object sender, NotificationEventArg arg)
        {
            OnNotification?.Invoke(sender, arg);
        }

        public event EventHandler<ProgressEventArg> OnProgress;
        public event EventHandler<NotificationEventArg> OnNotification;
    }
}
