// Stand-in for TortoiseSVN's SubWCRev COM server (LibSubWCRev), a Windows program that cannot run
// here: it reads the same working-copy details through the svn command-line client.
using System.Diagnostics;
using System.Xml;

namespace LibSubWCRev
{
    public class SubWCRev
    {
        public bool IsSvnItem { get; private set; }

        /// <summary>
        /// The item's last changed revision.
        /// </summary>
        public int Revision { get; private set; }

        public string Author { get; private set; }

        public string Date { get; private set; }

        public string Url { get; private set; }

        public bool HasModifications { get; private set; }

        /// <summary>
        /// Reads the details of one path; a path that svn does not know is not an svn item. The
        /// folders flag only matters for folders, whose subtree this stand-in does not walk.
        /// Throws when svn cannot be started.
        /// </summary>
        public void GetWCInfo(string path, bool folders, bool externals)
        {
            string info;
            IsSvnItem = runSvn("info --xml \"" + path + "\"", out info);
            if (IsSvnItem)
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(info);
                int revision;
                int.TryParse(readNode(document, "commit/@revision"), out revision);
                Revision = revision;
                Author = readNode(document, "commit/author");
                Date = readNode(document, "commit/date");
                Url = readNode(document, "url");
                string status;
                runSvn("status -q " + (externals ? "" : "--ignore-externals ") + "\"" + path + "\"", out status);
                HasModifications = status.Trim() != "";
            }
        }

        private string readNode(XmlDocument document, string path)
        {
            XmlNode node = document.SelectSingleNode("/info/entry/" + path);
            return node == null ? "" : node.InnerText;
        }

        /// <summary>
        /// Runs svn and tells whether it succeeded; its standard error is dropped.
        /// </summary>
        private bool runSvn(string arguments, out string output)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("svn", arguments);
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.UseShellExecute = false;
            using (Process process = Process.Start(startInfo))
            {
                process.BeginErrorReadLine();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
