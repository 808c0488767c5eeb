/*
 * WPF control that shows a LiveDesignToolsHubViewModel held in its DataContext and keeps parts of
 * its UI in step with it. Setting ViewModel subscribes to the view model's PropertyChanged and
 * Close events. Property changes are pushed onto the UI thread, where they either sync the
 * LoginControl password or rebind the placeholders when Model changes. A Close from the view model
 * is re-raised as this control's own Close event for the hosting form. Dispose detaches Close
 * listeners, disposes the view model and shuts down the control's dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Seltezo.DataSource.LiveDesign.Assistant.Models;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    /// <summary>
    /// Interaction logic for LiveDesignToolsHubControl.xaml
    /// </summary>
    public partial class LiveDesignToolsHubControl : UserControl, IDisposable
    {
        public LiveDesignToolsHubControl()
        {
            InitializeComponent();
        }

        public LiveDesignToolsHubViewModel ViewModel
        {
            get => DataContext as LiveDesignToolsHubViewModel;
            set
            {
                // Detach from the previous view model before replacing it, so its property changes
                // stop reaching this control; a null value just clears DataContext.
                if (DataContext is LiveDesignToolsHubViewModel oldViewModel)
                {
                    oldViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
                }

                DataContext = value;
                if (value != null)
                {
                    value.PropertyChanged += ViewModelOnPropertyChanged;
                    value.Close += OnViewModelClose;
                    LoginControl.Password = value.Password;
                }
            }
        }

        private void OnViewModelClose(object sender, EventArgs e)
        {
            Dispatcher.Invoke(RaiseCloseEvent);
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Password))
            {
                // Dispatcher.Invoke runs synchronously on the UI thread because the event may be
                // raised from another thread, and the password is written only when it differs.
                Dispatcher.Invoke(() => { if (LoginControl.Password != ViewModel.Password) LoginControl.Password = ViewModel.Password; });
            }
            else if (e.PropertyName == nameof(ViewModel.Model))
            {
                Dispatcher.Invoke(() =>
                {
                    ViewModel.ShowStatus("Displaying ...", "Spinner", true);
                    try
                    {
                        // Setting DataContext to the object it already holds raises no change, so
                        // each placeholder is cleared and then reassigned to force its bindings to
                        // re-evaluate against the new Model.
                        PlaceHolder.DataContext = null;
                        PlaceHolder.DataContext = DataContext;
                        ToolsButtonPlaceHolder.DataContext = null;
                        ToolsButtonPlaceHolder.DataContext = DataContext;
                        HomeButtonPlaceHolder.DataContext = null;
                        HomeButtonPlaceHolder.DataContext = DataContext;
                    }
                    finally
                    {
                        ViewModel.HideStatus();
                    }
                });
            }
        }

        private void OnExpandOrCollapse(object sender, RoutedEventArgs e)
        {
            if (e.Source is TreeViewItem treeViewItem)
            {
                if (treeViewItem.DataContext is TreeViewViewModelBase node)
                    node.IsExpanded = treeViewItem.IsExpanded;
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
                foreach (var x in Close.GetInvocationList())
                {
                    if (x is EventHandler k) Close -= k;
                }
            }
            ViewModel.Dispose();

            Dispatcher.InvokeShutdown();
        }
    }
}
