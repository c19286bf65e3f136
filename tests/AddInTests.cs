/*
 * Runs the property setter and the add-in on in-memory Word documents whose paths point into a
 * real svn working copy, then checks the custom properties and field results they end up with.
 * xUnit builds a new instance for each test, so each test gets a fresh WorkingCopy from the field
 * initializer and the settings from the constructor, and Dispose removes the working copy
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Microsoft.Office.Core;
using SVNAddIn.Logic;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace SVNAddIn.Tests
{
    public class AddInTests : IDisposable
    {
        private WorkingCopy m_workingCopy = new WorkingCopy();

        /// <summary>
        /// Lists two svn properties, as the host's config file would.
        /// </summary>
        public AddInTests()
        {
            // Only "reviewer" is set as an svn property on doc.txt, so this list yields one real
            // value and one not-set value.
            Properties.Settings.Default["SvnCustomProperties"] = new StringCollection { "reviewer", "approved" };
        }

        public void Dispose()
        {
            m_workingCopy.Dispose();
        }

        /// <summary>
        /// The stub indexer returns null for an unknown name, so asking for a property that was
        /// never written throws here instead of returning null.
        /// </summary>
        private static string property(Word.Document document, string name)
        {
            return (string)((DocumentProperties)document.CustomDocumentProperties)[name].Value;
        }

        /// <summary>
        /// Constructing the setter is all it takes, which is what ThisAddIn does on DocumentOpen.
        /// </summary>
        private static Word.Document setProperties(string path)
        {
            Word.Document document = new Word.Document(path);
            new DocumentPropertySetter(document);
            return document;
        }

        [Fact]
        public void KeywordsOfACommittedFileBecomeCustomProperties()
        {
            Word.Document document = setProperties(m_workingCopy.FilePath);
            Assert.Equal("1", property(document, "svnRevision"));
            Assert.Equal("tester", property(document, "svnAuthor"));
            Assert.Equal("file://" + m_workingCopy.FilePath.Replace("/wc/", "/repo/"), property(document, "svnUrl"));
            // The expected date comes from svn itself, so no timestamp is hard-coded.
            Assert.Equal(m_workingCopy.svn("info --show-item last-changed-date \"" + m_workingCopy.FilePath + "\""), property(document, "svnDate"));
            Assert.Equal("False", property(document, "svnHasModifications"));

            // The file now differs from its committed text, so svn status lists it and a new
            // setter reports True.
            File.AppendAllText(m_workingCopy.FilePath, " edited");
            Assert.Equal("True", property(setProperties(m_workingCopy.FilePath), "svnHasModifications"));

            Dictionary<string, string> values;
            // The reader is asked for an unknown keyword directly.
            new SvnPropertyReader(m_workingCopy.FilePath).getSvnKeywordValues(new StringCollection { "svnBranch" }, out values);
            Assert.Equal(LanguageManager.getString("ValueSvnKeywordNotSupported"), values["svnBranch"]);
        }

        [Fact]
        public void ListedSvnPropertiesBecomeCustomProperties()
        {
            Word.Document document = setProperties(m_workingCopy.FilePath);
            Assert.Equal("Ann Lee", property(document, "reviewer"));
            Assert.Equal(LanguageManager.getString("ValueCustomPropertyNotSet"), property(document, "approved"));
        }

        [Fact]
        public void WarningTellsWhatCouldNotBeRead()
        {
            Assert.Equal(LanguageManager.getString("WarningNone"), property(setProperties(m_workingCopy.FilePath), "svnWarning"));
            // Warnings are numbered, with one warning per line.
            Assert.Equal("1. " + LanguageManager.getString("WarningNotVersioned") + "\n", property(setProperties(m_workingCopy.UnversionedPath), "svnWarning"));

            string path = Environment.GetEnvironmentVariable("PATH");
            // With svn not found on PATH it cannot be started, which the setter reports as the
            // not-installed warning.
            Environment.SetEnvironmentVariable("PATH", "/nonexistent");
            try
            {
                Assert.Equal("1. " + LanguageManager.getString("WarningTortoiseNotInstalled") + "\n", property(setProperties(m_workingCopy.FilePath), "svnWarning"));
            }
            finally
            {
                // Tests run one at a time, so restoring PATH here is enough for the next test to
                // find svn again.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void OpeningADocumentInWordShowsItsSvnDetailsInFieldsOfEveryStoryAndSection()
        {
            Word.Application application = new Word.Application();
            new ThisAddIn(application);
            Word.Document document = new Word.Document(m_workingCopy.FilePath);
            Word.Range mainText = new Word.Range();
            mainText.Fields.Add(new Word.Field(document, "DOCPROPERTY svnRevision"));
            Word.Range footer = new Word.Range();
            footer.Fields.Add(new Word.Field(document, "DOCPROPERTY reviewer"));
            // A second footer in a later section, reached only through NextStoryRange.
            footer.NextStoryRange = new Word.Range();
            footer.NextStoryRange.Fields.Add(new Word.Field(document, "DOCPROPERTY svnAuthor"));
            document.StoryRanges.Add(mainText);
            document.StoryRanges.Add(footer);

            application.OpenDocument(document);

            Assert.Equal("1", mainText.Fields[0].Result);
            Assert.Equal("Ann Lee", footer.Fields[0].Result);
            Assert.Equal("tester", footer.NextStoryRange.Fields[0].Result);
            Assert.Equal(LanguageManager.getString("WarningNone"), property(document, "svnWarning"));
        }

        [Fact]
        public void AnExistingPropertyOfAnotherTypeBecomesAString()
        {
            Word.Document document = new Word.Document(m_workingCopy.FilePath);
            ((DocumentProperties)document.CustomDocumentProperties).Add("svnRevision", false, MsoDocProperties.msoPropertyTypeNumber, 7, null);
            new DocumentPropertySetter(document);
            DocumentProperty revision = ((DocumentProperties)document.CustomDocumentProperties)["svnRevision"];
            Assert.Equal(MsoDocProperties.msoPropertyTypeString, revision.Type);
            Assert.Equal("1", revision.Value);
        }
    }
}
