using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seltezo.DataFunctionCore.Util;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data.DataFunctions;
using Spotfire.Dxp.Framework.Library;

namespace Seltezo.DataFunctionCore
{
    /// <summary>
    /// The Pipeline Pilot data functions of the library: the data functions keyworded "_ppdf".
    /// </summary>
    public class LibraryModel
    {
        public LibraryModel(ModelContext p_modelContext)
        {
            ModelContext = p_modelContext;
        }

        public ModelContext ModelContext { get; }

        private LibraryManager LibraryManager
        {
            get { return ModelContext.AnalysisApplication.GetService<LibraryManager>(); }
        }

        public List<LibraryModelData> GetLibraryCollection()
        {
            LibraryManager l_libraryManager = LibraryManager;
            return l_libraryManager.Search("type:datafunction keywords:" + DataFunctionModel.KEYWORD, LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties)
                .Select(l_item => new LibraryModelData(l_item, l_libraryManager, ModelContext.AnalysisApplication))
                .ToList();
        }

        /// <summary>
        /// A new data function, to be placed in the default library folder.
        /// </summary>
        public DataFunctionModel CreateDataFunctionModel()
        {
            return new DataFunctionModel(ModelContext, null);
        }

        public DataFunctionModel CreateDataFunctionModel(LibraryModelData p_libraryModelData)
        {
            return new DataFunctionModel(ModelContext, p_libraryModelData.Definition, p_libraryModelData.Item);
        }

        public void Delete(LibraryModelData p_libraryModelData)
        {
            LibraryManager.Delete(p_libraryModelData.Item);
        }

        /// <summary>
        /// Forgets the client's Pipeline Pilot session.
        /// </summary>
        public void ResetPipelineSession()
        {
            ModelContext.PipelineClient.Reset();
        }
    }

    /// <summary>
    /// One data function of the library, as listed. Its protocol path shows LoadingLabel until its
    /// definition has been read in the background, then raises PropertyChanged.
    /// </summary>
    public class LibraryModelData : INotifyPropertyChanged
    {
        public static readonly string LoadingLabel = "Loading...";

        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(LibraryModelData));

        private readonly Lazy<DataFunctionDefinition> m_definition;

        public LibraryModelData(LibraryItem p_libraryItem, LibraryManager p_libraryManager, AnalysisApplication p_application)
        {
            Item = p_libraryItem;
            Id = p_libraryItem.Id;
            Title = p_libraryItem.Title;
            LibraryPath = p_libraryItem.Path;
            Description = p_libraryItem.Description;
            LastModified = p_libraryItem.LastModified;
            Created = p_libraryItem.Created;
            m_definition = new Lazy<DataFunctionDefinition>(() => DataFunctionDefinition.Load(p_libraryItem, p_libraryManager));
            ProtocolPath = LoadingLabel;
            ThreadPool.QueueUserWorkItem(l_state =>
            {
                try
                {
                    ProtocolPath = SyncedProtocolPath;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProtocolPath)));
                }
                catch (Exception ex)
                {
                    m_logger.Error("Could not read the data function " + LibraryPath, ex);
                }
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal LibraryItem Item { get; }

        internal DataFunctionDefinition Definition
        {
            get { return m_definition.Value; }
        }

        public Guid Id { get; }
        public string Title { get; }
        public string LibraryPath { get; }
        public string Description { get; }
        public DateTime LastModified { get; }
        public DateTime Created { get; }
        public string ProtocolPath { get; private set; }

        /// <summary>
        /// The protocol path the data function runs with (its "Path" setting).
        /// </summary>
        public string SyncedProtocolPath
        {
            get { return Setting("Path"); }
        }

        public string ProtocolGuid
        {
            get { return Setting("Guid"); }
        }

        private string Setting(string p_name)
        {
            string l_value;
            return Definition.Settings.TryGetValue(p_name, out l_value) ? l_value : null;
        }
    }

    /// <summary>
    /// A data function bound to a Pipeline Pilot protocol, as registered in the library: the
    /// protocol's parameters become its inputs and results its outputs, run by the
    /// PipelinePilotExecutor.
    /// </summary>
    public class DataFunctionModel
    {
        public const string PATH_PROPERTY = "PipelinePilotProtocolPath";

        /// <summary>
        /// The library keyword that marks a Pipeline Pilot data function.
        /// </summary>
        internal const string KEYWORD = "_ppdf";

        private string m_protocolGuid;
        private List<InputParameter> m_inputs = new List<InputParameter>();
        private List<OutputParameter> m_outputs = new List<OutputParameter>();

        /// <summary>
        /// Without a definition, a new data function in the default library folder.
        /// </summary>
        public DataFunctionModel(ModelContext p_modelContext, DataFunctionDefinition p_definition)
        {
            ModelContext = p_modelContext;
            Keywords = new List<string>();
            if (p_definition == null)
            {
                LibraryPath = p_modelContext.PreferenceData.DefaultLibraryPath;
                return;
            }
            FunctionName = p_definition.FunctionName;
            Description = p_definition.Description;
            AllowCaching = p_definition.AllowCaching;
            string l_path;
            p_definition.Settings.TryGetValue("Path", out l_path);
            ProtocolPath = l_path;
            p_definition.Settings.TryGetValue("Guid", out m_protocolGuid);
            m_inputs = p_definition.InputParameters.ToList();
            m_outputs = p_definition.OutputParameters.ToList();
        }

        public DataFunctionModel(ModelContext p_modelContext, DataFunctionDefinition p_definition, LibraryItem p_libraryItem)
            : this(p_modelContext, p_definition)
        {
            LibraryPath = p_libraryItem.Path.Substring(0, p_libraryItem.Path.LastIndexOf('/'));
            Keywords = p_libraryItem.Keywords.Where(l_keyword => l_keyword != KEYWORD).ToList();
        }

        public ModelContext ModelContext { get; }
        public string FunctionName { get; set; }
        public string LibraryPath { get; set; }
        public string ProtocolPath { get; private set; }
        public string Description { get; set; }
        public List<string> Keywords { get; set; }
        public bool AllowCaching { get; set; }

        /// <summary>
        /// Saves the data function as FunctionName in the library folder LibraryPath, replacing
        /// the one there. Returns the error, or null.
        /// </summary>
        public string Process()
        {
            LibraryManager l_libraryManager = ModelContext.AnalysisApplication.GetService<LibraryManager>();
            LibraryItem l_folder;
            if (!l_libraryManager.TryGetItem(string.IsNullOrEmpty(LibraryPath) ? "/" : LibraryPath, LibraryItemType.Folder, out l_folder))
            {
                return "The library folder '" + LibraryPath + "' does not exist.";
            }
            var l_builder = new DataFunctionDefinitionBuilder(FunctionName, TypeIdentifierFactory.PipelinePilotExecutor)
            {
                Description = Description,
                AllowCaching = AllowCaching
            };
            l_builder.Settings["Path"] = ProtocolPath;
            if (m_protocolGuid != null)
            {
                l_builder.Settings["Guid"] = m_protocolGuid;
            }
            m_inputs.ForEach(l_builder.InputParameters.Add);
            m_outputs.ForEach(l_builder.OutputParameters.Add);

            var l_metadata = new LibraryItemMetadataSettings { Description = Description ?? string.Empty };
            l_metadata.Keywords.Add(KEYWORD);
            Keywords.ForEach(l_metadata.Keywords.Add);
            l_metadata.Properties[PATH_PROPERTY] = new List<string> { ProtocolPath };
            try
            {
                l_builder.Build().Save(l_libraryManager, l_folder, FunctionName, l_metadata);
            }
            catch (LibraryException ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Binds the data function to another protocol; with p_checkProtocol the protocol must
        /// exist and its guid is taken, with p_refreshParameters its parameters are read. Returns
        /// the error, or null.
        /// </summary>
        public string ChangeProtocolPath(string p_protocolPath, bool p_refreshParameters, bool p_checkProtocol)
        {
            if (p_checkProtocol && !ModelContext.PipelineClient.CheckProtocolExists(p_protocolPath))
            {
                return "Protocol '" + p_protocolPath + "' not found";
            }
            ProtocolPath = p_protocolPath;
            try
            {
                if (p_checkProtocol)
                {
                    SetProtocolGuidFromProtocolPath(p_protocolPath);
                }
                if (p_refreshParameters)
                {
                    RefreshInputOutputParameters();
                }
            }
            catch (DataFunctionException ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Keeps the protocol path in the library item's properties.
        /// </summary>
        public void SetProtocolPathInLibraryItemProperty(LibraryManager p_libraryManager, LibraryItemMetadataSettings p_metadataSettings, LibraryItem p_libraryItem)
        {
            p_metadataSettings.Properties[PATH_PROPERTY] = new List<string> { ProtocolPath };
            p_libraryManager.ModifyMetadata(p_libraryItem, p_metadataSettings);
        }

        /// <summary>
        /// Throws an ApplicationException when the server does not answer. The call runs off the
        /// caller's synchronization context, so a form's UI thread does not wait on itself.
        /// </summary>
        public void SetProtocolGuidFromProtocolPath(string p_protocolPath)
        {
            m_protocolGuid = Task.Run(() => ModelContext.PipelineClient.GetProtocolInfoUsingRest(p_protocolPath)).GetAwaiter().GetResult()?.Id?.Guid;
        }

        /// <summary>
        /// Reads the protocol's parameters and results again as the data function's inputs and
        /// outputs; a parameter with no data function form throws a DataFunctionException.
        /// </summary>
        public void RefreshInputOutputParameters()
        {
            PipelineProtocolInfo l_protocolInfo = ModelContext.PipelineClient.GetProtocolInfo(ProtocolPath);
            m_inputs = l_protocolInfo.Parameters.Select(l_parameter => new DataFunctionInputParameter(l_parameter).Build()).ToList();
            m_outputs = l_protocolInfo.Results.Select(l_result => new DataFunctionOutputParameter(l_result).Build()).ToList();
        }
    }
}
