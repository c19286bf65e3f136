// Plays Word's part for the add-in: loads it on the stand-in Word, opens a document of the file
// named on the command line with DOCPROPERTY fields in its main text and footer, and prints what
// the add-in wrote.
using System;
using System.IO;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace SVNAddIn.Example
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: mono Example.exe PATH_OF_A_FILE_IN_A_WORKING_COPY");
                return 1;
            }
            Word.Application application = new Word.Application();
            new ThisAddIn(application);
            Word.Document document = new Word.Document(Path.GetFullPath(args[0]));
            Word.Range mainText = new Word.Range();
            mainText.Fields.Add(new Word.Field(document, "DOCPROPERTY svnRevision"));
            Word.Range footer = new Word.Range();
            footer.Fields.Add(new Word.Field(document, "DOCPROPERTY svnWarning"));
            document.StoryRanges.Add(mainText);
            document.StoryRanges.Add(footer);
            application.OpenDocument(document);
            foreach (DocumentProperty property in (DocumentProperties)document.CustomDocumentProperties)
            {
                Console.WriteLine(property.Name + " = " + property.Value);
            }
            foreach (Word.Range range in document.StoryRanges)
            {
                foreach (Word.Field field in range.Fields)
                {
                    Console.WriteLine("{ " + field.Code + " } shows: " + field.Result);
                }
            }
            return 0;
        }
    }
}
