using System;
using System.Collections.Generic;
using System.ComponentModel;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data.DataFunctions;
using Spotfire.Dxp.Framework.Library;

namespace Seltezo.DataFunctionCore
{
    // The library side of the data functions (listing, registering, editing them) is the data
    // functions panel's job (J21); only what the login and executor jobs use is joined here.

    /// <summary>
    /// The Pipeline Pilot data functions of the library.
    /// </summary>
    public class LibraryModel
    {
        public LibraryModel(ModelContext p_modelContext)
        {
            ModelContext = p_modelContext;
        }

        public ModelContext ModelContext { get; }

        public List<LibraryModelData> GetLibraryCollection()
        {
            throw new NotImplementedException();
        }

        public DataFunctionModel CreateDataFunctionModel()
        {
            throw new NotImplementedException();
        }

        public DataFunctionModel CreateDataFunctionModel(LibraryModelData p_libraryModelData)
        {
            throw new NotImplementedException();
        }

        public void Delete(LibraryModelData p_libraryModelData)
        {
            throw new NotImplementedException();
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
    /// One data function of the library, as listed.
    /// </summary>
    public class LibraryModelData : INotifyPropertyChanged
    {
        public static readonly string LoadingLabel = "Loading...";

        public LibraryModelData(LibraryItem p_libraryItem, LibraryManager p_libraryManager, AnalysisApplication p_application)
        {
            Id = p_libraryItem.Id;
            Title = p_libraryItem.Title;
            LibraryPath = p_libraryItem.Path;
            Description = p_libraryItem.Description;
            LastModified = p_libraryItem.LastModified;
            Created = p_libraryItem.Created;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id { get; }
        public string Title { get; }
        public string LibraryPath { get; }
        public string Description { get; }
        public DateTime LastModified { get; }
        public DateTime Created { get; }
        public string ProtocolPath { get; }
        public string SyncedProtocolPath { get; }
        public string ProtocolGuid { get; }
    }

    /// <summary>
    /// A data function bound to a Pipeline Pilot protocol, as registered in the library.
    /// </summary>
    public class DataFunctionModel
    {
        public const string PATH_PROPERTY = "PipelinePilotProtocolPath";

        public DataFunctionModel(ModelContext p_modelContext, DataFunctionDefinition p_definition)
        {
            throw new NotImplementedException();
        }

        public DataFunctionModel(ModelContext p_modelContext, DataFunctionDefinition p_definition, LibraryItem p_libraryItem)
        {
            throw new NotImplementedException();
        }

        public string FunctionName { get; set; }
        public string LibraryPath { get; set; }
        public string ProtocolPath { get; }
        public string Description { get; set; }
        public List<string> Keywords { get; set; }
        public bool AllowCaching { get; set; }

        public string Process()
        {
            throw new NotImplementedException();
        }

        public string ChangeProtocolPath(string p_protocolPath, bool p_refreshParameters, bool p_checkProtocol)
        {
            throw new NotImplementedException();
        }

        public void SetProtocolPathInLibraryItemProperty(LibraryManager p_libraryManager, LibraryItemMetadataSettings p_metadataSettings, LibraryItem p_libraryItem)
        {
            throw new NotImplementedException();
        }

        public void SetProtocolGuidFromProtocolPath(string p_protocolPath)
        {
            throw new NotImplementedException();
        }

        public void RefreshInputOutputParameters()
        {
            throw new NotImplementedException();
        }
    }
}
