// Stands in for the host API: data properties (document properties and the like), kept in memory.
using System;
using System.Collections.Generic;

namespace Spotfire.Dxp.Data
{
    /// <summary>
    /// What a property belongs to; callers name it as a default parameter value, so it is an enum.
    /// </summary>
    public enum DataPropertyClass
    {
        Document,
        Table,
        DataTable = Table,
        Column
    }

    [Flags]
    public enum DataPropertyAttributes
    {
        IsVisible = 1,
        IsEditable = 2,
        IsPersistent = 4,
        IsPrivate = 8,
        HasDefaultValue = 16,
        IsPropagated = 32,
        IsXMetadata = 64,
        SuggestedDefault = IsVisible | IsEditable | IsPersistent
    }

    public sealed class DataProperty
    {
        public static readonly DataPropertyAttributes DefaultAttributes =
            DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPersistent;

        private DataProperty(string name, object value, DataType dataType, DataPropertyAttributes attributes)
        {
            Name = name;
            Value = value;
            DataType = dataType;
            Attributes = attributes;
        }

        public static DataProperty CreateCustomPrototype(string name, object value, DataType dataType, DataPropertyAttributes attributes)
        {
            return new DataProperty(name, value, dataType, attributes);
        }

        public static DataProperty CreateCustomPrototype(string name, DataType dataType, DataPropertyAttributes attributes)
        {
            return new DataProperty(name, null, dataType, attributes);
        }

        public string Name { get; }
        public object Value { get; set; }
        public DataType DataType { get; }
        internal DataPropertyAttributes Attributes { get; }

        public bool IsUserEditable
        {
            get { return (Attributes & DataPropertyAttributes.IsEditable) != 0; }
        }

        public bool IsUserVisible
        {
            get { return (Attributes & DataPropertyAttributes.IsVisible) != 0; }
        }
    }

    public sealed class DataPropertyRegistry
    {
        private readonly Dictionary<DataPropertyClass, Dictionary<string, DataProperty>> m_properties =
            new Dictionary<DataPropertyClass, Dictionary<string, DataProperty>>();

        private Dictionary<string, DataProperty> Of(DataPropertyClass propertyClass)
        {
            Dictionary<string, DataProperty> properties;
            if (!m_properties.TryGetValue(propertyClass, out properties))
                m_properties[propertyClass] = properties = new Dictionary<string, DataProperty>();
            return properties;
        }

        public bool ContainsProperty(DataPropertyClass propertyClass, string name)
        {
            return Of(propertyClass).ContainsKey(name);
        }

        public void AddProperty(DataPropertyClass propertyClass, DataProperty property)
        {
            Of(propertyClass).Add(property.Name, property);
        }

        public DataProperty GetProperty(DataPropertyClass propertyClass, string name)
        {
            return Of(propertyClass)[name];
        }

        public bool TryGetProperty(DataPropertyClass propertyClass, string name, out DataProperty property)
        {
            return Of(propertyClass).TryGetValue(name, out property);
        }

        public IEnumerable<DataProperty> GetProperties(DataPropertyClass propertyClass)
        {
            return Of(propertyClass).Values;
        }
    }

    public sealed class DataManager : Spotfire.Dxp.Framework.DocumentModel.DocumentNode, IServiceProvider
    {
        internal DataManager()
        {
            Tables.Parent = this;
            DataFunctions.Parent = this;
        }

        public DataPropertyRegistry Properties { get; } = new DataPropertyRegistry();

        public DataTableCollection Tables { get; } = new DataTableCollection();

        public DataFunctions.DataFunctionCollection DataFunctions { get; } = new DataFunctions.DataFunctionCollection();

        /// <summary>
        /// The services of the application that holds the document.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            return Context.GetAncestor<Spotfire.Dxp.Application.Document>()?.Application.GetService(serviceType);
        }

        public Export.DataWriter CreateDataWriter(Export.DataWriterTypeIdentifier typeIdentifier)
        {
            return typeIdentifier.Create();
        }
    }
}
