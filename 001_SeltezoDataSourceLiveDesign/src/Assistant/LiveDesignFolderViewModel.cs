/*
 * Wraps a LiveDesign folder as a tree node that exposes its name, its reports and wrapped
 * subfolders, and switches its icon between open and closed as it expands.
 */
using System.Collections.Generic;
using System.Linq;
using Seltezo.LiveDesign.Client;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    public class LiveDesignFolderViewModel : TreeViewViewModelBase
    {
        private readonly LiveDesignFolder _source;

        public LiveDesignFolderViewModel(LiveDesignFolder source)
        {
            _source = source;
            // Wraps the whole subfolder tree recursively at construction; later changes to the
            // source's folder list are not reflected in this copied list.
            Folders = _source.Folders.Select(x => new LiveDesignFolderViewModel(x)).ToList();
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Listening to its own PropertyChanged keeps FontAwesomeImage in step with IsExpanded.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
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
    }
}
