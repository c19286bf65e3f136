using Word = Microsoft.Office.Interop.Word;

namespace SVNAddIn
{
    /// <summary>
    /// The add-in's start: Word hands it its Application, and every document opened from then on
    /// gets its svn details written.
    /// </summary>
    public class ThisAddIn
    {
        public ThisAddIn(Word.Application application)
        {
            application.DocumentOpen += new Word.ApplicationEvents4_DocumentOpenEventHandler(application_DocumentOpen);
        }

        private void application_DocumentOpen(Word.Document doc)
        {
            new Logic.DocumentPropertySetter(doc);
        }
    }
}
