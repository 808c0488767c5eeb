// Stands in for the host API: the named properties of a document node, created with a default or
// read back from the node's serialization data, and written into it.
using System.Runtime.Serialization;

namespace Spotfire.Dxp.Framework.DocumentModel
{
    public abstract partial class DocumentNode
    {
        public class PropertyNames
        {
            protected PropertyNames()
            {
            }

            protected static PropertyName CreatePropertyName(string name)
            {
                return new PropertyName(name);
            }
        }

        protected void CreateProperty<T>(PropertyName name, out UndoableProperty<T> property, T defaultValue)
        {
            property = new UndoableProperty<T>(name, defaultValue);
        }

        protected void DeserializeProperty<T>(SerializationInfo info, StreamingContext context, PropertyName name, out UndoableProperty<T> property)
        {
            property = new UndoableProperty<T>(name, (T)info.GetValue(name.Name, typeof(T)));
        }

        protected void SerializeProperty<T>(SerializationInfo info, StreamingContext context, UndoableProperty<T> property)
        {
            info.AddValue(property.Name.Name, property.Value);
        }

        protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }

    public sealed class PropertyName
    {
        internal PropertyName(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }

    /// <summary>
    /// A property value of a document node (the stand-in keeps no undo history).
    /// </summary>
    public sealed class UndoableProperty<T>
    {
        internal UndoableProperty(PropertyName name, T value)
        {
            Name = name;
            Value = value;
        }

        internal PropertyName Name { get; }

        public T Value { get; set; }
    }
}
