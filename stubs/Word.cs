// Stand-in for Word's interop types (Microsoft.Office.Interop.Word), since Word cannot run here: an
// application that opens documents held in memory, with only the members the add-in and the
// example call.
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);

    public class Application
    {
        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;

        /// <summary>
        /// Opens the document, raising DocumentOpen as Word does.
        /// </summary>
        public void OpenDocument(Document doc)
        {
            if (DocumentOpen != null)
            {
                DocumentOpen(doc);
            }
        }
    }

    public class Document
    {
        public Document(string fullName)
        {
            FullName = fullName;
            CustomDocumentProperties = new DocumentProperties();
            StoryRanges = new List<Range>();
        }

        public string FullName { get; private set; }

        public object CustomDocumentProperties { get; private set; }

        /// <summary>
        /// The first range of the main text, headers, footers and the other stories, each with its
        /// own fields.
        /// </summary>
        public List<Range> StoryRanges { get; private set; }
    }

    public class Range
    {
        public Range()
        {
            Fields = new List<Field>();
        }

        public List<Field> Fields { get; private set; }

        /// <summary>
        /// The same story in the next section, or null.
        /// </summary>
        public Range NextStoryRange { get; set; }
    }

    public class Field
    {
        private Document m_document;

        public Field(Document document, string code)
        {
            m_document = document;
            Code = code;
            Result = "";
        }

        public string Code { get; private set; }

        public string Result { get; private set; }

        /// <summary>
        /// A "DOCPROPERTY name" field shows the current value of that custom property.
        /// </summary>
        public void Update()
        {
            string[] words = Code.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 1 && words[0].ToUpperInvariant() == "DOCPROPERTY")
            {
                DocumentProperty property = ((DocumentProperties)m_document.CustomDocumentProperties)[words[1].Trim('"')];
                Result = property == null ? "Error! Unknown document property name." : property.Value.ToString();
            }
        }
    }
}
