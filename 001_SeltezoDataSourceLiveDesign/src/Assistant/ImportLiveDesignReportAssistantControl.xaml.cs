/*
 * Keeps a WPF control in step with its view model. Setting ViewModel swaps the DataContext,
 * subscribes to PropertyChanged and Close, and copies the password into the password box. From
 * then on the password is mirrored both ways, and tree expand or collapse changes are pushed to
 * the item view models. The view model's Close is re-raised on the control's dispatcher thread as
 * this control's own Close event. Dispose detaches Close listeners, disposes the view model and
 * shuts down the dispatcher, in that order.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Spotfire.Dxp.Application;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    /// <summary>
    /// Interaction logic for ImportLiveDesignReportAssistantControl.xaml
    /// </summary>
    public partial class ImportLiveDesignReportAssistantControl : UserControl, IDisposable
    {
        public ImportLiveDesignReportAssistantControl()
        {
            InitializeComponent();
        }

        public ImportLiveDesignReportAssistantViewModel ViewModel
        {
            get => DataContext as ImportLiveDesignReportAssistantViewModel;
            set
            {
                // Detaching PropertyChanged from the previous model keeps its password changes
                // from overwriting the box once another model is shown.
                var oldModel = DataContext as ImportLiveDesignReportAssistantViewModel;
                if (oldModel != null)
                {
                    oldModel.PropertyChanged -= ViewModelOnPropertyChanged;
                }
                DataContext = value;
                if (value != null)
                {
                    value.PropertyChanged += ViewModelOnPropertyChanged;
                    value.Close += OnViewModelClose;
                    // The password box is filled from code here, so its starting value is copied
                    // once; later changes arrive through ViewModelOnPropertyChanged.
                    txtPassword.Password = value.Password;
                }
            }
        }

        private void OnViewModelClose(object sender, EventArgs e)
        {
            // Invoke runs RaiseCloseEvent on the control's dispatcher thread and blocks the caller
            // until it finishes, so subscribers run on the UI thread whichever thread raised
            // Close.
            Dispatcher.Invoke(RaiseCloseEvent);
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ImportLiveDesignReportAssistantViewModel.Password))
            {
                Dispatcher.Invoke(() =>
                {
                    // Setting Password raises PasswordChanged, which writes back to the view model
                    // through OnPasswordChanged; skipping equal values stops that echo from
                    // repeating.
                    if (txtPassword.Password != ViewModel.Password)
                    {
                        txtPassword.Password = ViewModel.Password;
                    }
                });
            }
        }

        public void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each edit in the box is copied into the view model; the equality check above keeps
            // the round trip from looping.
            ViewModel.Password = txtPassword.Password;
        }

        private void OnExpandOrCollapse(object sender, RoutedEventArgs e)
        {
            // Uses e.Source rather than sender because the routed event bubbles, so the item that
            // actually changed is taken; items whose data context is not a TreeViewViewModelBase
            // are ignored.
            if (e.Source is TreeViewItem treeViewItem && treeViewItem.DataContext is TreeViewViewModelBase liveDesignViewModel)
            {
                liveDesignViewModel.IsExpanded = treeViewItem.IsExpanded;
            }
        }


        public event EventHandler Close;
        public void RaiseCloseEvent()
        {
            Close?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (Close != null)
            {
                // Every Close subscriber is removed so that none is still called or referenced
                // after disposal.
                foreach (var d in Close.GetInvocationList())
                {
                    if (d is EventHandler handler)
                    {
                        Close -= handler;
                    }
                }
            }

            ViewModel.Dispose();
            // Runs last because shutting down the dispatcher stops this control's thread from
            // processing further UI work.
            Dispatcher.InvokeShutdown();
        }
    }
}
