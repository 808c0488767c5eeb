// Stands in for the host API: the definition of a data function (its executor type, settings and
// input and output parameters) and the builders of its parameters.
using System.Collections.Generic;
using System.Linq;
using Spotfire.Dxp.Framework.DocumentModel;

namespace Spotfire.Dxp.Data.DataFunctions
{
    public enum ParameterType
    {
        Value,
        Column,
        Table
    }

    public enum DataFunctionNameHandling
    {
        UseLegacyNameMatching
    }

    public sealed class InputParameter
    {
        internal InputParameter(InputParameterBuilder builder)
        {
            Name = builder.Name;
            DisplayName = builder.DisplayName;
            Description = builder.Description;
            ParameterType = builder.ParameterType;
            IsOptional = builder.IsOptional;
            AllowedDataTypes = builder.AllowedDataTypes.ToList();
        }

        public string Name { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public ParameterType ParameterType { get; }
        public bool IsOptional { get; }
        public IList<DataType> AllowedDataTypes { get; }
    }

    public sealed class InputParameterBuilder
    {
        private readonly List<DataType> m_allowedDataTypes = new List<DataType>();

        public InputParameterBuilder(string name, ParameterType parameterType)
        {
            Name = name;
            DisplayName = name;
            ParameterType = parameterType;
        }

        public InputParameterBuilder(InputParameter parameter)
            : this(parameter.Name, parameter.ParameterType)
        {
            DisplayName = parameter.DisplayName;
            Description = parameter.Description;
            IsOptional = parameter.IsOptional;
            m_allowedDataTypes.AddRange(parameter.AllowedDataTypes);
        }

        public string Name { get; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public ParameterType ParameterType { get; }
        public bool IsOptional { get; set; }

        public IList<DataType> AllowedDataTypes
        {
            get { return m_allowedDataTypes.AsReadOnly(); }
        }

        public void AddAllowedDataType(DataType dataType)
        {
            m_allowedDataTypes.Add(dataType);
        }

        public InputParameter Build()
        {
            return new InputParameter(this);
        }
    }

    public sealed class OutputParameter
    {
        internal OutputParameter(OutputParameterBuilder builder)
        {
            Name = builder.Name;
            DisplayName = builder.DisplayName;
            Description = builder.Description;
            ParameterType = builder.ParameterType;
            Settings = new Dictionary<string, string>(builder.Settings);
        }

        public string Name { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public ParameterType ParameterType { get; }
        public IDictionary<string, string> Settings { get; }
    }

    public sealed class OutputParameterBuilder
    {
        public OutputParameterBuilder(string name, ParameterType parameterType)
        {
            Name = name;
            DisplayName = name;
            ParameterType = parameterType;
        }

        public OutputParameterBuilder(OutputParameter parameter)
            : this(parameter.Name, parameter.ParameterType)
        {
            DisplayName = parameter.DisplayName;
            Description = parameter.Description;
            foreach (KeyValuePair<string, string> setting in parameter.Settings)
                Settings.Add(setting.Key, setting.Value);
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public ParameterType ParameterType { get; }
        public IDictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        public OutputParameter Build()
        {
            return new OutputParameter(this);
        }
    }

    /// <summary>
    /// A function run by the executor registered for ServiceType.
    /// </summary>
    public sealed class DataFunctionDefinition
    {
        internal DataFunctionDefinition(DataFunctionDefinitionBuilder builder)
        {
            FunctionName = builder.FunctionName;
            ServiceType = builder.ServiceType;
            Description = builder.Description;
            AllowCaching = builder.AllowCaching;
            Settings = new Dictionary<string, string>(builder.Settings);
            InputParameters = builder.InputParameters.ToList().AsReadOnly();
            OutputParameters = builder.OutputParameters.ToList().AsReadOnly();
        }

        public string FunctionName { get; }
        public TypeIdentifier ServiceType { get; }
        public string Description { get; }
        public bool AllowCaching { get; }
        public IDictionary<string, string> Settings { get; }
        public IList<InputParameter> InputParameters { get; }
        public IList<OutputParameter> OutputParameters { get; }

        /// <summary>
        /// Reads a data function item of the library (see DataFunctionLibrary).
        /// </summary>
        public static DataFunctionDefinition Load(Spotfire.Dxp.Framework.Library.LibraryItem item, Spotfire.Dxp.Framework.Library.LibraryManager libraryManager)
        {
            // The library manager argument is ignored, and the item is read from its local file,
            // unlike the host API, which fetches the item through that library manager.
            return DataFunctionLibrary.Load(item);
        }

        /// <summary>
        /// Saves this definition as the data function TITLE of the library folder, replacing the
        /// one there, with the item metadata given.
        /// </summary>
        public Spotfire.Dxp.Framework.Library.LibraryItem Save(Spotfire.Dxp.Framework.Library.LibraryManager libraryManager, Spotfire.Dxp.Framework.Library.LibraryItem folder, string title, Spotfire.Dxp.Application.LibraryItemMetadataSettings metadata)
        {
            return DataFunctionLibrary.Save(this, libraryManager, folder, title, metadata);
        }
    }

    public sealed class DataFunctionDefinitionBuilder
    {
        public DataFunctionDefinitionBuilder(string functionName, TypeIdentifier serviceType)
        {
            FunctionName = functionName;
            ServiceType = serviceType;
        }

        public string FunctionName { get; set; }
        public TypeIdentifier ServiceType { get; }
        public string Description { get; set; }
        public bool AllowCaching { get; set; }
        public IDictionary<string, string> Settings { get; } = new Dictionary<string, string>();
        public IList<InputParameter> InputParameters { get; } = new List<InputParameter>();
        public IList<OutputParameter> OutputParameters { get; } = new List<OutputParameter>();

        public DataFunctionDefinition Build()
        {
            return new DataFunctionDefinition(this);
        }
    }
}
