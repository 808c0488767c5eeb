using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Threading;
using Seltezo.DataFunctionCore;
using log4net;

namespace Seltezo.DataFunctionForms;

/// <summary>
/// Describes a form view for a data function LibraryModel.
/// </summary>
public class LibraryView : Form
{
    /// <summary>
    /// Reference to the LibraryModel instance.
    /// </summary>
    private readonly LibraryModel m_model;

    /// <summary>
    /// The "cached version" of the library model data.
    /// </summary>
    private LibraryModelData[] m_libraryCache;

    /// <summary>
    /// True when a reload was requested while the background worker was busy.
    /// </summary>
    private bool m_reloadPending;

    /// <summary>
    /// The data function name to select in the queued reload.
    /// </summary>
    private string m_pendingSelection;

    /// <summary>
    /// Used to perform tasks such as refreshing the DataGridView.
    /// </summary>
    private System.Threading.Timer _timer;      
    
    /// <summary>
    /// The logger instance.
    /// </summary>
    private static ILog m_logger = LogManager.GetLogger(typeof(LibraryView));

    /// <summary>
    /// The delegate used to populate each view
    /// </summary>
    private delegate void PopulateViewDelegate(string p_selectedDataFunctionName, LibraryModelData[] p_dataFunctionList);

    private System.ComponentModel.IContainer components;
    private StatusStrip statusStrip1;
    private ToolStripStatusLabel statusLabel;
    private ImageList pipelineTreeViewIcons;
    private DataGridView dataFunctionGridView;
    private ToolStripStatusLabel toolStripStatusLabel1;
    private ToolStripButton closebutton;
    private TabControl libraryTabControl;
    private TabPage classicTabPage;
    private TabPage spotfireTabPage;
    private TabPage pipelineTabPage;
    private TreeView spotfireTreeView;
    private TreeView pipelineTreeView;
    private ImageList spotfireTreeViewIcon;
    private System.ComponentModel.BackgroundWorker backgroundWorker1;
    private ToolStripProgressBar toolStripProgressBar;
    private ToolStripStatusLabel toolStripStatusLabel2;
    private Panel buttonPanel;
    private GroupBox pipelinePilotGroupBox;
    private Button loginButton;
    private Button resetSessionButton;
    private GroupBox dataFunctionGroupBox;
    private Button registerNewButton;
    private Button editParametersButton;
    private Button helpButton;
    private Button deleteButton;
    private DataGridViewTextBoxColumn nameColumn;
    private DataGridViewTextBoxColumn pathColumn;
    private DataGridViewTextBoxColumn lastUpdatedColumn;
    private DataGridViewTextBoxColumn libraryColumn;

    /// <summary>
    /// Initializes a new instance of the LibraryView class.
    /// </summary>
    /// <param name="p_model">The model data.</param>
    public LibraryView(LibraryModel p_model)
    {
        m_model = p_model;
        // InitializeComponent attaches LibraryView_Load to Load before OnFormLoad is attached
        // below. Handlers run in the order they were attached, so on load the background refresh
        // starts before this form fills the cache on the UI thread.
        InitializeComponent();

        // Add progress and completed handler
        backgroundWorker1.ProgressChanged += BackgroundWorker1_ProgressChanged;
        backgroundWorker1.RunWorkerCompleted += BackgroundWorker1_RunWorkerCompleted;

        // Register event handlers
        Load += OnFormLoad;
        // Items held by the model are unsubscribed on close so they do not keep this form
        // referenced.
        Closed += LibraryView_Closed;

        // Create threading timer
        _timer = new System.Threading.Timer(RefreshOnTick, null, Timeout.Infinite, Timeout.Infinite);
    }

    /// <summary>
    /// Triggered when this form is loaded.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The eventargs.</param>
    private void OnFormLoad(object sender, EventArgs e)
    {
        // Ensures double buffering
        SetDataGridViewDoubleBuffered();

        // Prepare the cache and the data grid view
        dataFunctionGridView.VirtualMode = true;          
        // The grid stores no values; every cell is read from m_libraryCache on demand.
        dataFunctionGridView.CellValueNeeded += DataFunctionGridView_CellValueNeeded;

        // Fill the cache
        FillLibraryCache();
    }

    /// <summary>
    /// Reloads the library from the model and sorts it by title. It then moves the PropertyChanged
    /// subscriptions from the old items to the new ones and resizes the grid to match.
    /// </summary>
    private void FillLibraryCache()
    {
        var list = m_model.GetLibraryCollection();
        list.Sort((data, otherData) =>
        {
            if (data == null || otherData == null)
            {
                // Null entries never reach the title comparison.
                return object.ReferenceEquals(data, null) ? 0 : 1;
            }

            // Ordinal comparison is case-sensitive by character code, so "Zeta" (Z = 90) sorts
            // before "alpha" (a = 97). Null titles are accepted and sort first.
            return string.CompareOrdinal(data.Title, otherData.Title);
        });

        // The cache and the grid size are changed together on the UI thread, so the grid never
        // reads a cache whose length differs from its row count.
        Action updateCache = () =>
        {
            // Detach the handlers from the old items
            if (m_libraryCache != null && m_libraryCache.Length > 0)
            {
                foreach (var item in m_libraryCache)
                {
                    // Old items are unsubscribed before the cache is replaced. Otherwise they would
                    // keep calling into this form and keep it referenced.
                    item.PropertyChanged -= LibraryModelData_PropertyChanged;
                }
            }

            // Update the cache
            m_libraryCache = list.ToArray();

            // Attach the handlers to the new items
            foreach (LibraryModelData libraryModelData in m_libraryCache)
            {
                libraryModelData.PropertyChanged += LibraryModelData_PropertyChanged;
            }

            // In virtual mode RowCount decides which row indexes
            // CellValueNeeded asks for. It must equal the cache
            // length, or the lookup into m_libraryCache goes out
            // of range.
            dataFunctionGridView.RowCount = m_libraryCache.Length;
        };

        // Update the cache and the size of the grid, taking invoking into account
        if (dataFunctionGridView.InvokeRequired)
        {
            // This method runs on the UI thread from OnFormLoad and on the worker thread from
            // PopulateDataFunctions, so the cache and grid size are always set through the UI thread.
            dataFunctionGridView.Invoke(updateCache);
        }
        else
        {
            updateCache();
        }
    }

    /// <summary>
    /// Triggered when this form is closed.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The eventargs.</param>
    private void LibraryView_Closed(object sender, EventArgs e)
    {
        // The cache is still null if the form closes before any load.
        if (m_libraryCache != null && m_libraryCache.Length > 0)
        {
            // Remove handlers
            foreach (var item in m_libraryCache)
            {
                item.PropertyChanged -= LibraryModelData_PropertyChanged;
            }
        }
    }

    /// <summary>
    /// Called whenever the timer is triggered.
    /// </summary>
    /// <param name="p_stateInfo">The state of the timer.</param>
    private void RefreshOnTick(object p_stateInfo)
    {
        // Refresh the screen
        try
        {
        Invoke(new Action(() =>
                          {
                              // The timer callback runs on a thread-pool thread, so the repaint is
                              // marshalled to the UI thread. The timer is created stopped, with
                              // Timeout.Infinite for both due time and period.
                              Refresh();
                          }));
        }
        catch (Exception ex) when (IsDisposed || !IsHandleCreated)
        {
            // The form was closed before the delayed repaint ran.
            m_logger.Warn("Window was closed before the refresh", ex);
        }
    }          

    /// <summary>
    /// Triggered when a property on the library model data has changed.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The eventargs.</param>
    private void LibraryModelData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only ProtocolPath changes schedule a repaint through the timer; other property changes
        // leave the view as it is.
        if (e.PropertyName == "ProtocolPath")
        {
            // We need to refresh the datagridview to handle differently sorted items.
            _timer.Debounce(600);
        }
    }           

    /// <summary>
    /// Ensures that the datagridview is double buffered. In case of a terminal server,
    /// do not handle this, but let the server do this.
    /// </summary>
    private void SetDataGridViewDoubleBuffered()
    {
        // See https://stackoverflow.com/questions/642604/stop-flicker-on-datagridview-cell-value-changes
        //     https://stackoverflow.com/questions/300597/ways-to-increase-datagridview-load-time
        //     For some reason this is not a DOTNET Compact, so SystemInformation is available.
        if (!SystemInformation.TerminalServerSession)
        {
            // Following doesn't work in Compact, so we use Reflection and be done with compact support
            dataFunctionGridView.GetType()
                                .GetProperty("DoubleBuffered",
                                            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.SetValue(dataFunctionGridView, true, null);
        }
    }

    /// <summary>
    /// Triggered whenever the cell value is needed for a cell.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The event arguments.</param>
    private void DataFunctionGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
    {
        // The row index maps straight to the cache index, so rows appear in cache order, which
        // FillLibraryCache sorts by title.
        LibraryModelData libraryModelData = m_libraryCache[e.RowIndex];

        // Cells are matched by the column Name set in InitializeComponent. A renamed column would
        // stay blank because no case matches it.
        var column = dataFunctionGridView.Columns[e.ColumnIndex].Name;
        switch (column)
        {
            case "nameColumn":
                e.Value = libraryModelData.Title;
                break;
            case "pathColumn":
                e.Value = libraryModelData.ProtocolPath;
                break;
            case "lastUpdatedColumn":
                e.Value = libraryModelData.LastModified.ToLongDateString();
                break;
            case "libraryColumn":
                e.Value = libraryModelData.LibraryPath;
                break;
        }
    }
    
    /// <summary>
    /// Populates the Data Functions datagrid view.
    /// </summary>
    /// <param name="p_selectedDataFunctionName">The name of the data function to be selected.</param>
    private void PopulateDataFunctions(string p_selectedDataFunctionName)
    {
        // Runs on the worker thread from DoWork, so controls are touched only through Invoke.
        backgroundWorker1.ReportProgress(0, "Fetch data function from library");
            
        FillLibraryCache();

        // First update the classic list
        dataFunctionGridView.Invoke(new Action(() =>
                                               {
                                                   dataFunctionGridView.Refresh();
                                               }));
            
        backgroundWorker1.ReportProgress(50, "Loading Spotfire Library View");

        // Populate Spotfire library view         
        spotfireTreeView.Invoke(new PopulateViewDelegate(PopulateSpotfireTreeView), p_selectedDataFunctionName, m_libraryCache);

        backgroundWorker1.ReportProgress(100, "Loading Pipeline Pilot View");

        // Populate Pipeline Pilot view
        pipelineTreeView.Invoke(new PopulateViewDelegate(PopulatePipelineTreeView), p_selectedDataFunctionName,
                                m_libraryCache);
    }

    /// <summary>
    /// Populates the tree view on the Spotfire tab.
    /// </summary>
    /// <param name="p_selectedDataFunctionName">The name of the data function to be selected.</param>
    /// <param name="p_dataFunctionList">The data function list.</param>
    private void PopulateSpotfireTreeView(string p_selectedDataFunctionName, LibraryModelData[] p_dataFunctionList)
    {
        spotfireTreeView.Nodes.Clear();

        foreach (var libraryModelData in p_dataFunctionList)
        {
            // When no name is passed (null), Equals returns false for every item and nothing is
            // selected.
            var selected = libraryModelData.Title.Equals(p_selectedDataFunctionName);
            AddItemToTreeView(libraryModelData, spotfireTreeView, libraryModelData.LibraryPath, libraryModelData.Description + " (" + libraryModelData.LastModified + ")", selected);
        }

        // Sort the view
        spotfireTreeView.Sort();
    }

    /// <summary>
    /// Populates the tree view on the Pipeline Pilot tab.
    /// </summary>
    /// <param name="p_selectedDataFunctionName">The name of the data function to be selected.</param>
    /// <param name="p_dataFunctionList">The data function list.</param>
    private void PopulatePipelineTreeView(string p_selectedDataFunctionName, LibraryModelData[] p_dataFunctionList)
    {
        pipelineTreeView.Nodes.Clear();

        foreach (var libraryModelData in p_dataFunctionList)
        {
            var selected = libraryModelData.Title.Equals(p_selectedDataFunctionName);
            // This tree is built from Description rather than LibraryPath, and its tooltip shows
            // the Title.
            AddItemToTreeView(libraryModelData, pipelineTreeView, libraryModelData.Description, libraryModelData.Title + " (" + libraryModelData.LastModified + ")", selected);
        }

        // Sort the view
        pipelineTreeView.Sort();
    }

    /// <summary>
    /// Adds a library model to the tree view.
    /// </summary>
    /// <param name="p_libraryData">The library  model item.</param>
    /// <param name="p_treeView">The tree view instance.</param>
    /// <param name="p_path">The path to populate in the datafunction path.</param>
    /// <param name="p_tooltipMessage">The tooltip message.</param>
    /// <param name="p_selectedState">If true, data function is selected.</param>
    private void AddItemToTreeView(LibraryModelData p_libraryData,
                                   TreeView p_treeView,
                                   string p_path,
                                   string p_tooltipMessage,
                                   bool p_selectedState)
    {
        TreeNodeCollection nodes = p_treeView.Nodes;

        // Empty segments are dropped, so "/Tools//Stats/Fit" gives ["Tools", "Stats", "Fit"]: two
        // folder levels and the leaf "Fit".
        var parts = p_path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            // A path without segments is shown as a single leaf.
            parts = new[] { p_path };
        }
        int i;

        // The loop stops before the last segment. Afterwards i equals parts.Length - 1 and indexes
        // the leaf name.
        for (i = 0; i < parts.Length - 1; i++)
        {
            var item = parts[i];

            TreeNode aNode;

            // The string indexer looks nodes up by key, which is the Name given to Add, and that
            // lookup ignores case. So "Tools/x" and "tools/y" share one folder node.
            if (nodes[item] == null)
            {
                aNode = nodes.Add(item, item);
                aNode.ImageIndex = 0;
                aNode.SelectedImageIndex = 0;
                nodes = aNode.Nodes;
            }
            else
            {
                aNode       = nodes[item];
                nodes = aNode.Nodes;
            }

            if (p_selectedState)
            {
                // Every folder on the path to the selected item is expanded so the selected leaf
                // is visible.
                aNode.Expand();
            }
        }

        // Handle the data function node
        var dataFunctionNode = nodes.Add(parts[i], parts[i]);
        // Only leaf nodes carry a Tag. GetSelectedModel ignores folder nodes because their Tag is
        // null.
        dataFunctionNode.Tag                = p_libraryData;
        // Leaves use image index 2 and folders use 0, in whichever ImageList the tree uses.
        dataFunctionNode.ImageIndex         = 2;
        dataFunctionNode.SelectedImageIndex = 2;
        dataFunctionNode.ToolTipText        = p_tooltipMessage;

        // Select it if required
        if (p_selectedState)
        {
            p_treeView.SelectedNode = dataFunctionNode;
        }
    }

    /// <summary>
    /// Triggered when edit button has been pressed.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The eventargs.</param>
    private void editParametersButton_Click(object sender, EventArgs e)
    {
        // Editing needs a Pipeline Pilot session; cancelling the login dialog aborts the edit.
        if(!m_model.ModelContext.PipelineClient.Authenticated)
        {
            if (!LoginDialog.ShowLoginDialog(m_model.ModelContext, this))
            {
                return;
            }
        }

        var items = GetSelectedModel();

        // GetSelectedModel returns at most one item, so nothing happens when nothing is selected.
        if (items.Count == 1)
        {
            LibraryModelData a_libraryModelData = items[0];

            DataFunctionModel a_DataFunctionModel = m_model.CreateDataFunctionModel(a_libraryModelData);
            DataFunctionView a_editView = new DataFunctionView(a_DataFunctionModel, true);
            a_editView.ShowDialog(this);
            if (a_editView.DialogResult == DialogResult.OK)
            {
                // Update data ...
                var l_error = a_DataFunctionModel.Process();
                // An empty or null string means success. The list is reloaded afterwards either
                // way, with the edited function selected by name.
                if (!string.IsNullOrEmpty(l_error))
                {
                    MessageBox.Show(l_error);
                }

                // Refresh the cache/list
                StartReload(a_DataFunctionModel.FunctionName);
            }
        }
    }

    /// <summary>
    /// Runs on the UI thread after each background load.
    /// </summary>
    private void BackgroundWorker1_RunWorkerCompleted(Object sender,
                                                      System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
        // DoWork may have logged in, so the status and the Register button are updated after every
        // background run.
        UpdateLoggedStatus(m_model.ModelContext.PipelineClient.Authenticated);

        // Start a reload that was requested while this run was busy
        if (m_reloadPending)
        {
            m_reloadPending = false;
            backgroundWorker1.RunWorkerAsync(m_pendingSelection);
        }
    }

    /// <summary>
    /// Starts a background reload, or queues it until the running one completes.
    /// </summary>
    private void StartReload(string p_selectedDataFunctionName)
    {
        if (backgroundWorker1.IsBusy)
        {
            m_reloadPending = true;
            m_pendingSelection = p_selectedDataFunctionName;
            return;
        }

        backgroundWorker1.RunWorkerAsync(p_selectedDataFunctionName);
    }

    /// <summary>
    /// Triggered when user wants to add a new item.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The eventargs.</param>
    private void registerNewButton_Click(object sender, EventArgs e)
    {   
        if (!m_model.ModelContext.PipelineClient.Authenticated)
        {
            if (!LoginDialog.ShowLoginDialog(m_model.ModelContext, this))
            {
                return;
            }
        }

        // Get the model
        var dataFunctionModel = m_model.CreateDataFunctionModel();

        // Select the PP protocol first so we have something valid to go on...
        PipelinePilotProtocolsView protocolsView = new PipelinePilotProtocolsView(dataFunctionModel);
        // The protocol is chosen before the function details, and cancelling here registers
        // nothing.
        protocolsView.ShowDialog(this);

        if (protocolsView.DialogResult == DialogResult.OK)
        {
            // And register/update...
            DataFunctionView addDataFunction = new DataFunctionView(dataFunctionModel, false);
            addDataFunction.ShowDialog(this);
            
            if (addDataFunction.DialogResult == DialogResult.OK)
            {
                // Register ...
                var l_error = dataFunctionModel.Process();
                if (!string.IsNullOrEmpty(l_error))
                {
                    MessageBox.Show(l_error);
                }

                // Refresh the cache/list
                StartReload(dataFunctionModel.FunctionName);
            }
        }
    }

    /// <summary>
    /// Triggered when the delete button has been pressed.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The eventargs.</param>
    private void deleteButton_Click(object sender, EventArgs e)
    {
        var items = GetSelectedModel();

        if (items.Count > 0)
        {
            foreach (LibraryModelData dataFunction in items)
            {
                // Each deletion is tried on its own. A failure is shown, the remaining items are
                // still deleted, and the list is reloaded afterwards.
                try
                {
                    m_model.Delete(dataFunction);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            // Update to the cache/grid..
            StartReload(null);
        }
    }

    /// <summary>
    /// Retrieve the selected instances of datafunctions.
    /// </summary>
    /// <returns>A list of selected datafunctions.</returns>
    private List<LibraryModelData> GetSelectedModel()
    {
        List<LibraryModelData> a_dataFunctions = new List<LibraryModelData>();

        // The selection comes only from the active tab, and each tab yields at most one item.
        if (libraryTabControl.SelectedTab == spotfireTabPage)
        {
            if (spotfireTreeView.SelectedNode != null && spotfireTreeView.SelectedNode.Tag != null)
            {
                a_dataFunctions.Add((LibraryModelData)spotfireTreeView.SelectedNode.Tag);
            }
        }
        else if (libraryTabControl.SelectedTab == pipelineTabPage)
        {
            if (pipelineTreeView.SelectedNode != null && pipelineTreeView.SelectedNode.Tag != null)
            {
                a_dataFunctions.Add((LibraryModelData)pipelineTreeView.SelectedNode.Tag);
            }
        }
        else if (libraryTabControl.SelectedTab == classicTabPage)
        {
            if (dataFunctionGridView.SelectedRows.Count > 0)
            {
                var row = dataFunctionGridView.SelectedRows[0];
                a_dataFunctions.Add(m_libraryCache[row.Index]);
            }
        }

        return a_dataFunctions;
    }

    /// <summary>
    /// Triggered when the Close button
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The eventargs.</param>
    private void toolStripButton1_Click(object sender, EventArgs e)
    {
        // We need to close this view and return the selected item
        DialogResult = DialogResult.OK;
        // DialogResult is set before closing so a caller using ShowDialog receives OK.
        Close();
    }

    /// <summary>
    /// Triggered whenever the Reset button is pressed.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The eventargs.</param>
    private void button3_Click(object sender, EventArgs e)
    {   
        // Reset (which includes logout)
        m_model.ResetPipelineSession();

        // Shown as disconnected without asking the client, since the reset includes a logout.
        UpdateLoggedStatus(false);
    }

    /// <summary>
    /// Shows the connection state in the status label and enables Register only while connected.
    /// </summary>
    private void UpdateLoggedStatus(bool p_logged)
    {
        if (p_logged)
        {
            toolStripStatusLabel2.Text = "Connected to Pipeline Pilot";
            // Register is enabled only while connected and starts disabled in InitializeComponent.
            // Edit prompts for login itself instead.
            registerNewButton.Enabled   = true;
        }
        else
        {
            toolStripStatusLabel2.Text = "Not connected to Pipeline Pilot";
            registerNewButton.Enabled   = false;
        }
    }

    /// <summary>
    /// Help button Click handler, open up help document.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The event arguments.</param>
    private void button4_Click(object sender, EventArgs e)
    {
        // Help/Tutorial.htm is resolved against the directory of the executing assembly's CodeBase
        // and opened by the shell.
        System.Diagnostics.Process.Start(System.IO.Path.Combine(
                                             System.IO.Path.GetDirectoryName(
                                                 System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase),
                                             "Help/Tutorial.htm"));
    }    

    /// <summary>
    /// DoWork event handler to allow multithreading support.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The event arguments.</param>
    private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
        // All exceptions are caught here, so RunWorkerCompleted always runs normally and failures
        // only reach the log.
        try
        {
            // Update list of data functions
            PopulateDataFunctions(e.Argument as string);

            // Verify that we are logged ...            
            backgroundWorker1.ReportProgress(80, "Login to Pipeline Pilot");

            // Ensure at least we have login done (but not logged as well..)            
            if (!m_model.ModelContext.PipelineClient.Authenticated)
            {
                // Login runs only after the library has loaded, using the stored server URL and
                // session ID. A failure is caught below like a load failure.
                m_model.ModelContext.PipelineClient.Login(m_model.ModelContext.PreferenceData.BaseURLServer, m_model.ModelContext.PreferenceData.SessionID);
            }

            backgroundWorker1.ReportProgress(100);
        }
        catch (Exception ex) 
        {
            // Invoke on a disposed control throws, so closing the window during loading ends up
            // here. That case is logged as a warning rather than an error.
            if (IsDisposed)
            {
                // Since this is executed from another thread, is is possible that the window was closed in the meantime...
                m_logger.Warn("Windows was closed before the loading was complete",
                              ex);
            }
            else
            {
                m_logger.Error("Failed to load library", ex);
            }
        }
    }

    /// <summary>
    /// Handler whenever the ProgressChanged event was raised.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The arguments.</param>
    private void BackgroundWorker1_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
    {
        // ProgressChanged arrives on the UI thread, possibly after the form has closed, so a
        // disposed strip is left alone.
        if(statusStrip1.IsDisposed)
        {
            return;
        }

        // Reported values stay within the bar's default range of 0 to 100.
        toolStripProgressBar.Value = e.ProgressPercentage;

        if(e.UserState != null)
        {
            // A report without text, like the final ReportProgress(100), keeps the previous status
            // message.
            toolStripStatusLabel2.Text = e.UserState as string;
        }

        // Repaints the strip at once instead of waiting for the next paint cycle.
        statusStrip1.Refresh();
    }

    /// <summary>
    /// Triggered when this view is loaded.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The eventargs.</param>
    private void LibraryView_Load(object sender, EventArgs e)
    {
        // Start background worker
        backgroundWorker1.RunWorkerAsync();
    }

    /// <summary>
    /// Triggered when the login button has been pressed.
    /// </summary>
    /// <param name="sender">The caller instance.</param>
    /// <param name="e">The eventargs.</param>
    private void loginButton_Click(object sender, EventArgs e)
    {
        LoginDialog.ShowLoginDialog(m_model.ModelContext, this);

        UpdateLoggedStatus(m_model.ModelContext.PipelineClient.Authenticated);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Column Name values set here are the keys matched in DataFunctionGridView_CellValueNeeded.
    /// AddItemToTreeView relies on image index 0 for folders and 2 for leaves in both image lists.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryView));
        this.statusStrip1 = new StatusStrip();
        this.statusLabel = new ToolStripStatusLabel();
        this.toolStripProgressBar = new ToolStripProgressBar();
        this.toolStripStatusLabel2 = new ToolStripStatusLabel();
        this.toolStripStatusLabel1 = new ToolStripStatusLabel();
        this.closebutton = new ToolStripButton();
        this.pipelineTreeViewIcons = new ImageList(this.components);
        this.dataFunctionGridView = new DataGridView();
        this.nameColumn = new DataGridViewTextBoxColumn();
        this.pathColumn = new DataGridViewTextBoxColumn();
        this.lastUpdatedColumn = new DataGridViewTextBoxColumn();
        this.libraryColumn = new DataGridViewTextBoxColumn();
        this.libraryTabControl = new TabControl();
        this.classicTabPage = new TabPage();
        this.spotfireTabPage = new TabPage();
        this.spotfireTreeView = new TreeView();
        this.spotfireTreeViewIcon = new ImageList(this.components);
        this.pipelineTabPage = new TabPage();
        this.pipelineTreeView = new TreeView();
        this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
        this.buttonPanel = new Panel();
        this.pipelinePilotGroupBox = new GroupBox();
        this.loginButton = new Button();
        this.resetSessionButton = new Button();
        this.dataFunctionGroupBox = new GroupBox();
        this.registerNewButton = new Button();
        this.editParametersButton = new Button();
        this.helpButton = new Button();
        this.deleteButton = new Button();
        this.statusStrip1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)this.dataFunctionGridView).BeginInit();
        this.libraryTabControl.SuspendLayout();
        this.classicTabPage.SuspendLayout();
        this.spotfireTabPage.SuspendLayout();
        this.pipelineTabPage.SuspendLayout();
        this.buttonPanel.SuspendLayout();
        this.pipelinePilotGroupBox.SuspendLayout();
        this.dataFunctionGroupBox.SuspendLayout();
        this.SuspendLayout();
        // 
        // statusStrip1
        // 
        this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.statusLabel,
            this.toolStripProgressBar,
            this.toolStripStatusLabel2,
            this.toolStripStatusLabel1,
            this.closebutton});
        this.statusStrip1.Location = new System.Drawing.Point(0, 425);
        this.statusStrip1.Name = "statusStrip1";
        this.statusStrip1.Size = new System.Drawing.Size(798, 27);
        this.statusStrip1.SizingGrip = false;
        this.statusStrip1.TabIndex = 1;
        this.statusStrip1.Text = "statusStrip1";
        // 
        // statusLabel
        // 
        this.statusLabel.Name = "statusLabel";
        this.statusLabel.Size = new System.Drawing.Size(0, 22);
        // 
        // toolStripProgressBar
        // 
        this.toolStripProgressBar.Name = "toolStripProgressBar";
        this.toolStripProgressBar.Size = new System.Drawing.Size(100, 21);
        // 
        // toolStripStatusLabel2
        // 
        this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
        this.toolStripStatusLabel2.Size = new System.Drawing.Size(112, 22);
        this.toolStripStatusLabel2.Text = "toolStripStatusLabel";
        // 
        // toolStripStatusLabel1
        // 
        this.toolStripStatusLabel1.ForeColor = System.Drawing.Color.Transparent;
        this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
        this.toolStripStatusLabel1.Size = new System.Drawing.Size(434, 22);
        this.toolStripStatusLabel1.Spring = true;
        // 
        // closebutton
        // 
        this.closebutton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
        this.closebutton.Name = "closebutton";
        this.closebutton.Size = new System.Drawing.Size(104, 25);
        this.closebutton.Text = "Close";
        this.closebutton.Click += new EventHandler(this.toolStripButton1_Click);
        // 
        // pipelineTreeViewIcons
        // 
        this.pipelineTreeViewIcons.ImageStream = (ImageListStreamer)resources.GetObject("pipelineTreeViewIcons.ImageStream");
        this.pipelineTreeViewIcons.TransparentColor = System.Drawing.Color.Transparent;
        this.pipelineTreeViewIcons.Images.SetKeyName(0, "Folder-icon.png");
        this.pipelineTreeViewIcons.Images.SetKeyName(1, "Document-Blank-icon.png");
        this.pipelineTreeViewIcons.Images.SetKeyName(2, "");
        // 
        // dataFunctionGridView
        // 
        this.dataFunctionGridView.AllowUserToAddRows = false;
        this.dataFunctionGridView.AllowUserToDeleteRows = false;
        this.dataFunctionGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        this.dataFunctionGridView.BackgroundColor = System.Drawing.SystemColors.ButtonHighlight;
        this.dataFunctionGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataFunctionGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.nameColumn,
            this.pathColumn,
            this.lastUpdatedColumn,
            this.libraryColumn});
        this.dataFunctionGridView.Dock = DockStyle.Fill;
        this.dataFunctionGridView.GridColor = System.Drawing.SystemColors.ButtonHighlight;
        this.dataFunctionGridView.Location = new System.Drawing.Point(3, 3);
        this.dataFunctionGridView.Name = "dataFunctionGridView";
        this.dataFunctionGridView.RowHeadersVisible = false;
        this.dataFunctionGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        this.dataFunctionGridView.Size = new System.Drawing.Size(634, 393);
        this.dataFunctionGridView.TabIndex = 3;
        // 
        // nameColumn
        // 
        this.nameColumn.HeaderText = "Name";
        this.nameColumn.Name = "nameColumn";
        this.nameColumn.ReadOnly = true;
        // 
        // pathColumn
        // 
        this.pathColumn.HeaderText = "Protocol";
        this.pathColumn.Name = "pathColumn";
        this.pathColumn.ReadOnly = true;
        // 
        // lastUpdatedColumn
        // 
        this.lastUpdatedColumn.HeaderText = "Last update";
        this.lastUpdatedColumn.Name = "lastUpdatedColumn";
        this.lastUpdatedColumn.ReadOnly = true;
        // 
        // libraryColumn
        // 
        this.libraryColumn.HeaderText = "Library";
        this.libraryColumn.Name = "libraryColumn";
        this.libraryColumn.ReadOnly = true;
        // 
        // libraryTabControl
        // 
        this.libraryTabControl.Controls.Add(this.classicTabPage);
        this.libraryTabControl.Controls.Add(this.spotfireTabPage);
        this.libraryTabControl.Controls.Add(this.pipelineTabPage);
        this.libraryTabControl.Dock = DockStyle.Fill;
        this.libraryTabControl.Location = new System.Drawing.Point(0, 0);
        this.libraryTabControl.Name = "libraryTabControl";
        this.libraryTabControl.SelectedIndex = 0;
        this.libraryTabControl.Size = new System.Drawing.Size(648, 425);
        this.libraryTabControl.TabIndex = 4;
        // 
        // classicTabPage
        // 
        this.classicTabPage.Controls.Add(this.dataFunctionGridView);
        this.classicTabPage.Location = new System.Drawing.Point(4, 22);
        this.classicTabPage.Name = "classicTabPage";
        this.classicTabPage.Padding = new Padding(3);
        this.classicTabPage.Size = new System.Drawing.Size(640, 399);
        this.classicTabPage.TabIndex = 0;
        this.classicTabPage.Text = "Table View";
        this.classicTabPage.UseVisualStyleBackColor = true;
        // 
        // spotfireTabPage
        // 
        this.spotfireTabPage.Controls.Add(this.spotfireTreeView);
        this.spotfireTabPage.Location = new System.Drawing.Point(4, 22);
        this.spotfireTabPage.Name = "spotfireTabPage";
        this.spotfireTabPage.Padding = new Padding(3);
        this.spotfireTabPage.Size = new System.Drawing.Size(640, 399);
        this.spotfireTabPage.TabIndex = 1;
        this.spotfireTabPage.Text = "Spotfire Library View";
        this.spotfireTabPage.UseVisualStyleBackColor = true;
        // 
        // spotfireTreeView
        // 
        this.spotfireTreeView.Dock = DockStyle.Fill;
        this.spotfireTreeView.HideSelection = false;
        this.spotfireTreeView.ImageIndex = 0;
        this.spotfireTreeView.ImageList = this.spotfireTreeViewIcon;
        this.spotfireTreeView.Location = new System.Drawing.Point(3, 3);
        this.spotfireTreeView.Name = "spotfireTreeView";
        this.spotfireTreeView.SelectedImageIndex = 0;
        this.spotfireTreeView.ShowNodeToolTips = true;
        this.spotfireTreeView.Size = new System.Drawing.Size(634, 393);
        this.spotfireTreeView.TabIndex = 0;
        // 
        // spotfireTreeViewIcon
        // 
        this.spotfireTreeViewIcon.ImageStream = (ImageListStreamer)resources.GetObject("spotfireTreeViewIcon.ImageStream");
        this.spotfireTreeViewIcon.TransparentColor = System.Drawing.Color.Transparent;
        this.spotfireTreeViewIcon.Images.SetKeyName(0, "Folder.bmp");
        this.spotfireTreeViewIcon.Images.SetKeyName(1, "dataFunction.bmp");
        this.spotfireTreeViewIcon.Images.SetKeyName(2, "dataFunction.bmp");
        // 
        // pipelineTabPage
        // 
        this.pipelineTabPage.Controls.Add(this.pipelineTreeView);
        this.pipelineTabPage.Location = new System.Drawing.Point(4, 22);
        this.pipelineTabPage.Name = "pipelineTabPage";
        this.pipelineTabPage.Padding = new Padding(3);
        this.pipelineTabPage.Size = new System.Drawing.Size(640, 399);
        this.pipelineTabPage.TabIndex = 2;
        this.pipelineTabPage.Text = "Pipeline Pilot View";
        this.pipelineTabPage.UseVisualStyleBackColor = true;
        // 
        // pipelineTreeView
        // 
        this.pipelineTreeView.Dock = DockStyle.Fill;
        this.pipelineTreeView.HideSelection = false;
        this.pipelineTreeView.ImageIndex = 0;
        this.pipelineTreeView.ImageList = this.pipelineTreeViewIcons;
        this.pipelineTreeView.Location = new System.Drawing.Point(3, 3);
        this.pipelineTreeView.Name = "pipelineTreeView";
        this.pipelineTreeView.SelectedImageIndex = 0;
        this.pipelineTreeView.ShowNodeToolTips = true;
        this.pipelineTreeView.Size = new System.Drawing.Size(634, 393);
        this.pipelineTreeView.TabIndex = 0;
        // 
        // backgroundWorker1
        // 
        this.backgroundWorker1.WorkerReportsProgress = true;
        this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
        // 
        // buttonPanel
        // 
        this.buttonPanel.Controls.Add(this.pipelinePilotGroupBox);
        this.buttonPanel.Controls.Add(this.dataFunctionGroupBox);
        this.buttonPanel.Dock = DockStyle.Right;
        this.buttonPanel.Location = new System.Drawing.Point(648, 0);
        this.buttonPanel.Name = "buttonPanel";
        this.buttonPanel.Size = new System.Drawing.Size(150, 425);
        this.buttonPanel.TabIndex = 8;
        // 
        // pipelinePilotGroupBox
        // 
        this.pipelinePilotGroupBox.Controls.Add(this.loginButton);
        this.pipelinePilotGroupBox.Controls.Add(this.resetSessionButton);
        this.pipelinePilotGroupBox.Dock = DockStyle.Top;
        this.pipelinePilotGroupBox.Location = new System.Drawing.Point(0, 139);
        this.pipelinePilotGroupBox.Name = "pipelinePilotGroupBox";
        this.pipelinePilotGroupBox.Size = new System.Drawing.Size(150, 82);
        this.pipelinePilotGroupBox.TabIndex = 6;
        this.pipelinePilotGroupBox.TabStop = false;
        this.pipelinePilotGroupBox.Text = "Pipeline Pilot";
        // 
        // loginButton
        // 
        this.loginButton.Location = new System.Drawing.Point(6, 19);
        this.loginButton.Name = "loginButton";
        this.loginButton.Size = new System.Drawing.Size(138, 23);
        this.loginButton.TabIndex = 5;
        this.loginButton.Text = "Login";
        this.loginButton.UseVisualStyleBackColor = true;
        this.loginButton.Click += new EventHandler(this.loginButton_Click);
        // 
        // resetSessionButton
        // 
        this.resetSessionButton.Location = new System.Drawing.Point(6, 48);
        this.resetSessionButton.Name = "resetSessionButton";
        this.resetSessionButton.Size = new System.Drawing.Size(138, 23);
        this.resetSessionButton.TabIndex = 3;
        this.resetSessionButton.Text = "Logout";
        this.resetSessionButton.UseVisualStyleBackColor = true;
        this.resetSessionButton.Click += new EventHandler(this.button3_Click);
        // 
        // dataFunctionGroupBox
        // 
        this.dataFunctionGroupBox.Controls.Add(this.registerNewButton);
        this.dataFunctionGroupBox.Controls.Add(this.editParametersButton);
        this.dataFunctionGroupBox.Controls.Add(this.helpButton);
        this.dataFunctionGroupBox.Controls.Add(this.deleteButton);
        this.dataFunctionGroupBox.Dock = DockStyle.Top;
        this.dataFunctionGroupBox.Location = new System.Drawing.Point(0, 0);
        this.dataFunctionGroupBox.Name = "dataFunctionGroupBox";
        this.dataFunctionGroupBox.Size = new System.Drawing.Size(150, 139);
        this.dataFunctionGroupBox.TabIndex = 7;
        this.dataFunctionGroupBox.TabStop = false;
        this.dataFunctionGroupBox.Text = "Data Function";
        // 
        // registerNewButton
        // 
        this.registerNewButton.Enabled = false;
        this.registerNewButton.Location = new System.Drawing.Point(6, 19);
        this.registerNewButton.Name = "registerNewButton";
        this.registerNewButton.Size = new System.Drawing.Size(138, 23);
        this.registerNewButton.TabIndex = 0;
        this.registerNewButton.Text = "Register new";
        this.registerNewButton.UseVisualStyleBackColor = true;
        this.registerNewButton.Click += new EventHandler(this.registerNewButton_Click);
        // 
        // editParametersButton
        // 
        this.editParametersButton.Location = new System.Drawing.Point(6, 48);
        this.editParametersButton.Name = "editParametersButton";
        this.editParametersButton.Size = new System.Drawing.Size(138, 23);
        this.editParametersButton.TabIndex = 1;
        this.editParametersButton.Text = "Edit";
        this.editParametersButton.UseVisualStyleBackColor = true;
        this.editParametersButton.Click += new EventHandler(this.editParametersButton_Click);
        // 
        // helpButton
        // 
        this.helpButton.Location = new System.Drawing.Point(6, 106);
        this.helpButton.Name = "helpButton";
        this.helpButton.Size = new System.Drawing.Size(138, 23);
        this.helpButton.TabIndex = 4;
        this.helpButton.Text = "Help";
        this.helpButton.UseVisualStyleBackColor = true;
        this.helpButton.Click += new EventHandler(this.button4_Click);
        // 
        // deleteButton
        // 
        this.deleteButton.Location = new System.Drawing.Point(6, 77);
        this.deleteButton.Name = "deleteButton";
        this.deleteButton.Size = new System.Drawing.Size(138, 23);
        this.deleteButton.TabIndex = 2;
        this.deleteButton.Text = "Delete";
        this.deleteButton.UseVisualStyleBackColor = true;
        this.deleteButton.Click += new EventHandler(this.deleteButton_Click);
        // 
        // LibraryView
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(798, 452);
        this.Controls.Add(this.libraryTabControl);
        this.Controls.Add(this.buttonPanel);
        this.Controls.Add(this.statusStrip1);
        this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        this.Name = "LibraryView";
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Seltezo Pipeline Pilot Data Functions";
        this.Load += new EventHandler(this.LibraryView_Load);
        this.statusStrip1.ResumeLayout(false);
        this.statusStrip1.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)this.dataFunctionGridView).EndInit();
        this.libraryTabControl.ResumeLayout(false);
        this.classicTabPage.ResumeLayout(false);
        this.spotfireTabPage.ResumeLayout(false);
        this.pipelineTabPage.ResumeLayout(false);
        this.buttonPanel.ResumeLayout(false);
        this.pipelinePilotGroupBox.ResumeLayout(false);
        this.dataFunctionGroupBox.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
