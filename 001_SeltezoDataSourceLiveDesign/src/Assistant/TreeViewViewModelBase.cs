/*
 * Base for the project and folder tree nodes. It provides change notification for selection,
 * expansion and the icon name, plus a Selected event that the assistant subscribes to for
 * refreshing its report list.
 */
using System;
using System.ComponentModel;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    public abstract class TreeViewViewModelBase :INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Selected;
        protected TreeViewViewModelBase()
        {
            // Nodes start with the closed-folder icon until expansion changes it.
            this._fontAwesomeImage = "Folder";
        }

        /// <summary>
        /// Exceptions from subscribers propagate to the setter that raised the change.
        /// </summary>
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsSelected
        {
            get { return this._isSelected; }
            // Every assignment of true raises Selected, even when the node is already selected,
            // and it fires after PropertyChanged; assigning false raises only PropertyChanged.
            set
            {
                this._isSelected = value;
                this.RaisePropertyChanged(nameof(IsSelected));

                if (_isSelected)
                {
                    RaiseSelected();
                }
            }
        }

        private void RaiseSelected()
        {
            Selected?.Invoke(this, EventArgs.Empty);
        }

        public bool IsExpanded
        {
            get { return this._isExpanded; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged, so the
            // icon handler in derived classes runs each time.
            set
            {
                this._isExpanded = value;
                this.RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        public string FontAwesomeImage
        {
            get { return _fontAwesomeImage; }
            set
            {
                _fontAwesomeImage = value;
                RaisePropertyChanged();
            }
        }

        private bool _isSelected;
        private bool _isExpanded;
        private string _fontAwesomeImage;

    }
}
