/*
 * Copies Subversion information about a Word document into the document's custom properties, then
 * refreshes its fields. Assigning Document drives everything. The SvnPropertyReader is pointed at
 * the document's path. The keyword and custom-property values named in the add-in settings are
 * fetched into two dictionaries, and each pair is written as a string custom property. The
 * reader's warning text is stored under svnWarning, and finally every field in every story is
 * updated.
 */
using System;
using Word = Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace SVNAddIn.Logic
{
    class DocumentPropertySetter
    {
        private Word.Document m_document;
        private SvnPropertyReader m_propertyReader;
        private Dictionary<string, string> m_svnKeywords;
        private Dictionary<string, string> m_svnCustomProperties;

        /// <summary>
        /// The reader is built before Document is assigned, because the setter writes the reader's
        /// Path and reads values from it; reversing the two lines would hit a null reader.
        /// </summary>
        public DocumentPropertySetter(Word.Document doc)
        { 
            m_propertyReader = new SvnPropertyReader(doc.FullName);
            Document = doc;
        }

        public Word.Document Document
        {
            get { return m_document; }
            set
            {
                m_document = value;
                // Setting Path reruns the svn queries for the new file, so the values read below
                // belong to this document and not to a previously assigned one.
                m_propertyReader.Path = Document.FullName;
                m_propertyReader.getSvnKeywordValues(Properties.Settings.Default.SvnKeywords, out m_svnKeywords);
                m_propertyReader.getCustomPropertyValues(Properties.Settings.Default.SvnCustomProperties, out m_svnCustomProperties);
                updateProperties(ref m_svnKeywords);
                updateProperties(ref m_svnCustomProperties);
                // The warning text is written whether or not any problem occurred, so svnWarning
                // always exists and holds the localized no-warning text when the state is clean.
                updatePropertie("svnWarning", m_propertyReader.getWarningValue());
                updateFields();
            }
        }

        private void updateProperties(ref Dictionary<string, string> properties)
        {
            foreach (KeyValuePair<string, string> property in properties)
            {
                updatePropertie(property.Key, property.Value);
            }
        }

        /// <summary>
        /// Deleting first and then recreating means the property always ends up as a string,
        /// whatever type an earlier property of that name had. The existence check in
        /// createPropertie therefore finds it absent on this path.
        /// </summary>
        private void updatePropertie(string propertyName, string propertyValue)
        {
            DocumentProperties docProperties = (DocumentProperties)m_document.CustomDocumentProperties;
            deletePropertie(propertyName);
            createPropertie(propertyName);
            docProperties[propertyName].Value = propertyValue;
        }

        private void createPropertie(string propertyName)
        {
            DocumentProperties docProperties = (DocumentProperties)m_document.CustomDocumentProperties;
            if (!isDocumentPropertie(propertyName))
            {
                // The initial value passed here is overwritten right after by updatePropertie,
                // which sets the real value through the name indexer.
                docProperties.Add(propertyName, false, MsoDocProperties.msoPropertyTypeString, "White Papers", null);
            }
        }

        private void deletePropertie(string propertyName)
        {
            DocumentProperties docProperties = (DocumentProperties)m_document.CustomDocumentProperties;
            if (isDocumentPropertie(propertyName))
            {
                docProperties[propertyName].Delete();
            }
        }

        private void updateFields()
        {
            // StoryRanges covers headers, footers and other stories besides the main text;
            // document.Fields alone would miss fields there. It holds only the first range of each
            // story type; NextStoryRange leads to the same story in later sections.
            foreach (Word.Range storyRange in m_document.StoryRanges)
            {
                for (Word.Range range = storyRange; range != null; range = range.NextStoryRange)
                {
                    foreach (Word.Field field in range.Fields)
                    {
                        field.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan over all custom properties with a case-sensitive name comparison; an empty
        /// collection yields false.
        /// </summary>
        private Boolean isDocumentPropertie(string propertyName)
        {
            DocumentProperties docProperties = (DocumentProperties)m_document.CustomDocumentProperties;
            foreach (DocumentProperty docProperty in docProperties)
            {
                if (docProperty.Name == propertyName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
