// Stand-in for Office's shared interop types (Microsoft.Office.Core), which cannot be had here: a
// document's custom properties kept in memory, with only the members the add-in calls.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoDocProperties
    {
        msoPropertyTypeNumber = 1,
        msoPropertyTypeString = 4
    }

    public class DocumentProperty
    {
        private DocumentProperties m_owner;

        public DocumentProperty(DocumentProperties owner, string name, MsoDocProperties type, object value)
        {
            m_owner = owner;
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; private set; }

        public MsoDocProperties Type { get; private set; }

        public object Value { get; set; }

        public void Delete()
        {
            m_owner.remove(this);
        }
    }

    public class DocumentProperties : IEnumerable
    {
        private List<DocumentProperty> m_properties = new List<DocumentProperty>();

        /// <summary>
        /// The property with this name, or null when there is none.
        /// </summary>
        public DocumentProperty this[object index]
        {
            get { return m_properties.Find(property => property.Name == (string)index); }
        }

        public DocumentProperty Add(string Name, bool LinkToContent, object Type, object Value, object LinkSource)
        {
            DocumentProperty property = new DocumentProperty(this, Name, (MsoDocProperties)Type, Value);
            m_properties.Add(property);
            return property;
        }

        public IEnumerator GetEnumerator()
        {
            return m_properties.GetEnumerator();
        }

        internal void remove(DocumentProperty property)
        {
            m_properties.Remove(property);
        }
    }
}
