/*
 * Holds a name and value pair for a document property. The constructors set no field, the name
 * only, or both.
 */
namespace Seltezo.Sketcher.Panel.DTO
{
    public class DocPropDTO
    {
        public string Name;
        public string Value;

        public DocPropDTO()
        {
        }

        public DocPropDTO(string name)
        {
            Name = name;
        }

        public DocPropDTO(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
