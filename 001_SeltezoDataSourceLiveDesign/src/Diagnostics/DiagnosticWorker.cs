/*
 * Base for diagnostic checks that expose their state, result status, message and name as bindable
 * properties. Each setter stores the value and raises PropertyChanged with its own name through
 * CallerMemberName. Run only marks the state Running, and subclasses add the real work.
 * RaiseWorkFinished sends a result to WorkFinished listeners, and ApplyResult copies a result's
 * status and message and then marks the state Run.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Seltezo.DataSource.LiveDesign.Utils;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    public abstract class DiagnosticWorker : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept for subclasses; the base class never reads it.
        /// </summary>
        protected readonly IServiceProvider _serviceProvider;

        private DiagnosticState _currentState;
        private ResultStatus _resultStatus;
        private string _message;
        private string _name;

        protected DiagnosticWorker(string name, IServiceProvider serviceProvider)
        {
            // Goes through the property setter, so PropertyChanged fires, but no handler can be
            // attached yet.
            Name = name;
            _serviceProvider = serviceProvider;
        }

        public DiagnosticState CurrentState
        {
            get => _currentState;
            protected set
            {
                _currentState = value;
                OnPropertyChanged();
            }
        }

        public ResultStatus ResultStatus
        {
            get => _resultStatus;
            protected set
            {
                _resultStatus = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get => _message;
            protected set
            {
                _message = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            protected set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        public virtual void Run(Guid runningSession)
        {
            this.CurrentState = DiagnosticState.Running;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler<WorkFinishedEventArg> WorkFinished;

        protected void RaiseWorkFinished(DiagnosticResult result)
        {
            WorkFinished?.Invoke(this, new WorkFinishedEventArg(this, result));
        }

        /// <summary>
        /// CurrentState is set last, so a handler reacting to it already sees the new status and
        /// message.
        /// </summary>
        public void ApplyResult(DiagnosticResult eResult)
        {
            this.ResultStatus = eResult.Status;
            this.Message = eResult.Message;
            this.CurrentState = DiagnosticState.Run;
        }
    }
}
