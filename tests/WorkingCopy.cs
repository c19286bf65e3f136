/*
 * Builds a throwaway svn repository and working copy by running svnadmin and svn, and gives the
 * tests the paths of a committed file and an unversioned file. Every command goes through run,
 * which throws when the command fails. Dispose deletes the whole tree.
 */
using System;
using System.Diagnostics;
using System.IO;

// One test changes PATH, which every svn call reads.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SVNAddIn.Tests
{
    /// <summary>
    /// A throwaway repository with a working copy holding doc.txt, committed by "tester" with the
    /// svn property reviewer set, and a file outside the working copy.
    /// </summary>
    class WorkingCopy : IDisposable
    {
        /// <summary>
        /// A random name under the temp folder keeps runs from sharing a repository.
        /// </summary>
        private string m_root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public WorkingCopy()
        {
            Directory.CreateDirectory(m_root);
            run("svnadmin", "create \"" + m_root + "/repo\"");
            svn("checkout -q \"file://" + m_root + "/repo\" \"" + m_root + "/wc\"");
            File.WriteAllText(FilePath, "text");
            // The file sits outside the wc folder, so svn does not know it.
            File.WriteAllText(UnversionedPath, "text");
            svn("add -q \"" + FilePath + "\"");
            svn("propset -q reviewer \"Ann Lee\" \"" + FilePath + "\"");
            // This is the repository's first commit, so the file's revision is 1 and its author is
            // tester.
            svn("commit -q -m first --username tester \"" + FilePath + "\"");
        }

        public string FilePath
        {
            get { return m_root + "/wc/doc.txt"; }
        }

        public string UnversionedPath
        {
            get { return m_root + "/outside.txt"; }
        }

        public string svn(string arguments)
        {
            return run("svn", arguments);
        }

        public void Dispose()
        {
            Directory.Delete(m_root, true);
        }

        private string run(string program, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            using (Process process = Process.Start(startInfo))
            {
                // Trimming drops svn's trailing newline, so the output compares equal to a
                // property value.
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception(program + " " + arguments + " failed");
                }
                return output;
            }
        }
    }
}
