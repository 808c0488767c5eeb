/*
 * Code-behind for a WPF user control whose constructor just loads its XAML-defined content through
 * InitializeComponent and adds no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using Seltezo.DataSource.LiveDesign.Assistant.Models;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    /// <summary>
    /// Interaction logic for LiveDesignToolsControl.xaml
    /// </summary>
    public partial class LiveDesignToolsControl : UserControl
    {
        public LiveDesignToolsControl()
        {
            InitializeComponent();
        }
    }
}
