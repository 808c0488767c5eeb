/*
 * Wraps a LiveDesign project as the top tree node, with wrapped folders beneath it. It exposes the
 * project's reports and a report count taken from the source, and its icon toggles like a folder's
 * when it expands.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Seltezo.LiveDesign.Client;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    public class LiveDesignProjectViewModel : TreeViewViewModelBase
    {
        private readonly LiveDesignProject _source;

        public LiveDesignProjectViewModel(LiveDesignProject source)
        {
            _source = source;
            // Folder wrappers are built once here; subscribing to their Selected events is left to
            // the owner.
            Folders = _source.Folders.Select(x => new LiveDesignFolderViewModel(x)).ToList();

            PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == nameof(IsExpanded))
            {
                FontAwesomeImage = IsExpanded ? "FolderOpen" : "Folder";
            }
        }

        public string Name
        {
            get { return _source.Name; }
        }

        public List<LiveDesignFolderViewModel> Folders { get; }

        public List<LiveReport> LiveReports
        {
            get
            {
                return _source.LiveReports;
            }
        }

        /// <summary>
        /// The assistant uses this count to track displayed reports while it fills the tree.
        /// </summary>
        public int ReportsCount()
        {
            return _source.ReportsCount();
        }
    }
}
