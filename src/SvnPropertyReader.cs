/*
 * Reads Subversion information about one file from two sources. The LibSubWCRev COM object
 * supplies author, date, URL, revision and modification status. The svn command-line client,
 * through the XML output of proplist and propget, supplies the file's versioned properties.
 * Assigning Path runs all queries at once and caches the results, and the public getters only read
 * those caches. Failures are not thrown to callers; they are collected as bits in a State flag
 * set, and any set bit makes the getters return localized placeholder text, while getWarningValue
 * turns the bits into a numbered message.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SVNAddIn.Logic
{
    class SvnPropertyReader
    {
        const string SVN_EXECUTABLE = "svn";
        const string CMD_SVN_HELP = "help";
        const string CMD_SVN_PROPLIST_XML = "proplist --xml";
        const string CMD_SVN_PROPGET_XML = "propget --xml";
        const string XML_ELEMENT_PROPERTY = "property";
        const string XML_ATTRIBUTE_NAME = "name";

        /// <summary>
        /// Bit flags, so several problems can be recorded together; NO_ERROR is the absence of
        /// every bit.
        /// </summary>
        [Flags]
        public enum State
        {
            NO_ERROR = 0x0,
            ERROR_SVN_NOT_INSTALLED = 0x1,
            WARNING_NOT_VERSIONED = 0x2,
            WARNING_PROPLIST_NOT_READ = 0x4,
            WARNING_PROPGET_NOT_READ = 0x8
        }

        private LibSubWCRev.SubWCRev    m_subWcRev;
        private string                  m_path;
        private State                   m_state;
        private List<string>            m_svnProplist;
        private Dictionary<string,string>    m_svnPropget;

        public SvnPropertyReader(string fullFilePath)
        {
            m_state = State.NO_ERROR;
            m_svnProplist = new List<string>();
            m_svnPropget = new Dictionary<string,string>();
            try
            {
                m_subWcRev = new LibSubWCRev.SubWCRev();
                // Running svn help checks that the command-line client can be started.
                // executeCommandSync returns an empty string when the start fails, and that is
                // taken as svn being absent.
                String svnHelp = executeCommandSync(CMD_SVN_HELP);
                if (svnHelp == "")
                {
                    m_state |= State.ERROR_SVN_NOT_INSTALLED;
                }
            }
            catch
            {
                // If the COM object cannot be created, m_subWcRev stays null. The GetWCInfo call
                // in the Path setter then throws and is caught, which sets this flag again.
                m_state |= State.ERROR_SVN_NOT_INSTALLED;
            }
            Path = fullFilePath;
        }

        /* Properties */
        public string Path
        {
            get { return m_path; }
            set
            {
                m_path = value;
                // Only the per-file warnings are cleared. ERROR_SVN_NOT_INSTALLED stays set once
                // raised, so a reader that failed at construction never yields real values for any
                // later path.
                m_state &= ~(State.WARNING_NOT_VERSIONED | State.WARNING_PROPLIST_NOT_READ | State.WARNING_PROPGET_NOT_READ);
                try
                {
                    m_subWcRev.GetWCInfo(m_path, true, true);
                    if (!m_subWcRev.IsSvnItem)
                    {
                        m_state |= State.WARNING_NOT_VERSIONED;
                    }
                    // Order matters: proplist fills the name list that propget iterates. Both do
                    // nothing unless the state is still NO_ERROR, so an unversioned file or a
                    // failed proplist skips the later steps.
                    cmdSvnProplist();
                    cmdSvnPropgetAll();
                }
                catch
                {
                    m_state |= State.ERROR_SVN_NOT_INSTALLED;
                }
            }
        }

        public State States
        {
            get { return m_state; }
        }

        /* Methods */
        public void getCustomPropertyValues(StringCollection svnCustomProperties, out Dictionary<string, string> values)
        {
            // Dictionary.Add throws ArgumentException if the settings list the same name twice.
            values = new Dictionary<string, string>();
            foreach (String svnCustomPropertie in svnCustomProperties)
            {
                values.Add(svnCustomPropertie, getCustomPropertyValue(svnCustomPropertie));
            }
        }

        public void getSvnKeywordValues(StringCollection svnKeywords, out Dictionary<string, string> values)
        {
            values = new Dictionary<string, string>();
            // Each requested keyword maps to its value, or to placeholder text when any state bit
            // is set or the name is not one of the five handled keywords.
            foreach (String svnKeyword in svnKeywords)
            {
                values.Add(svnKeyword, getSvnKeywordValue(svnKeyword));
            }
        }

        /// <summary>
        /// Example: with ERROR_SVN_NOT_INSTALLED and WARNING_NOT_VERSIONED set (value 3), the
        /// result is "1. " plus the not-installed text and a newline, then "2. " plus the
        /// not-versioned text and a newline. nr counts only the bits present, in enum order.
        /// </summary>
        public string getWarningValue()
        {
            int nr = 1;
            string ret = "";
            if (m_state == State.NO_ERROR)
            {
                ret = LanguageManager.getString("WarningNone");
            }
            else
            {
                if ((m_state & State.ERROR_SVN_NOT_INSTALLED) == State.ERROR_SVN_NOT_INSTALLED)
                {
                    ret += nr + ". " + LanguageManager.getString("WarningTortoiseNotInstalled") + "\n";
                    nr++;
                }
                if ((m_state & State.WARNING_NOT_VERSIONED) == State.WARNING_NOT_VERSIONED)
                {
                    ret += nr + ". " + LanguageManager.getString("WarningNotVersioned") + "\n";
                    nr++;
                }
                if ((m_state & State.WARNING_PROPLIST_NOT_READ) == State.WARNING_PROPLIST_NOT_READ)
                {
                    ret += nr + ". " + LanguageManager.getString("WarningProplistNotRead") + "\n";
                    nr++;
                }
                if ((m_state & State.WARNING_PROPGET_NOT_READ) == State.WARNING_PROPGET_NOT_READ)
                {
                    ret += nr + ". " + LanguageManager.getString("WarningPropGetNotRead") + "\n";
                    nr++;
                }
            }
            return ret;
        }

        /* PRIVATE - Methods */
        private String getCustomPropertyValue(String svnCustomPropertie)
        {
            String ret;
            // Any bit, warning or error, suppresses the cached value. A propget failure on a
            // single property therefore turns every custom property into the not-set text.
            if (m_state == State.NO_ERROR)
            {
                if (!m_svnPropget.TryGetValue(svnCustomPropertie, out ret))
                {
                    ret = LanguageManager.getString("ValueCustomPropertyNotSet");
                }
            }
            else
            {
                ret = LanguageManager.getString("ValueCustomPropertyNotSet");
            }
            return ret;
        }

        private String getSvnKeywordValue(String svnKeyword)
        {
            String ret;
            if (m_state == State.NO_ERROR)
            {
                // Names are matched case-sensitively. Unknown names get a separate not-supported
                // text rather than the not-set text.
                switch (svnKeyword)
                {
                    case "svnAuthor":
                        ret = m_subWcRev.Author.ToString();
                        break;

                    case "svnDate":
                        ret = m_subWcRev.Date.ToString();
                        break;

                    case "svnUrl":
                        ret = m_subWcRev.Url.ToString();
                        break;

                    case "svnRevision":
                        ret = m_subWcRev.Revision.ToString();
                        break;

                    case "svnHasModifications":
                        ret = m_subWcRev.HasModifications.ToString();
                        break;

                    default:
                        ret = LanguageManager.getString("ValueSvnKeywordNotSupported");
                        break;
                }
            }
            else
            {
                ret = LanguageManager.getString("ValueSvnKeywordNotSet");
            }
            return ret;
        }

        private void cmdSvnProplist()
        {
            if (m_state == State.NO_ERROR)
            {
                try
                {
                    m_svnProplist.Clear();
                    // The path is wrapped in quotes so a path containing spaces reaches svn as one
                    // argument.
                    String ret = executeCommandSync(CMD_SVN_PROPLIST_XML + " \"" + m_path + "\"");
                    StringReader strReader = new StringReader(ret);
                    XmlReader reader = XmlReader.Create(strReader);
                    while (reader.Read())
                    {
                        XmlNodeType type = reader.NodeType;
                        // In proplist XML each property is an empty element carrying its name
                        // attribute, which is why only empty elements are accepted here.
                        if ((type == XmlNodeType.Element) && reader.Name.Equals(XML_ELEMENT_PROPERTY) && reader.IsEmptyElement && reader.HasAttributes)
                        {
                            String name = getNameAttribute(reader);
                            if (!name.Equals(""))
                            {
                                // getNameAttribute leaves the reader on the name attribute, so
                                // reader.Value here is that same name.
                                m_svnProplist.Add(reader.Value);
                            }
                        }
                    }
                }
                catch
                {
                    // A failure discards any names already collected, and the flag set here stops
                    // cmdSvnPropgetAll from running.
                    m_svnProplist.Clear();
                    m_state |= State.WARNING_PROPLIST_NOT_READ;
                }
            }
        }

        private void cmdSvnPropgetAll()
        {
            if (m_state == State.NO_ERROR)
            {
                m_svnPropget.Clear();
                foreach (String svnProperty in m_svnProplist)
                {
                    // Starts as the not-set text so that a property whose output has no matching
                    // element still gets an entry.
                    string value = LanguageManager.getString("ValueCustomPropertyNotSet");
                    try
                    {
                        string result = executeCommandSync(CMD_SVN_PROPGET_XML + " \"" + svnProperty + "\" \"" + m_path + "\"");
                        StringReader strReader = new StringReader(result);
                        XmlReader reader = XmlReader.Create(strReader);
                        while (reader.Read())
                        {
                            XmlNodeType type = reader.NodeType;
                            // Here the element must be non-empty, since propget places the value
                            // inside the property element as text.
                            if ((type == XmlNodeType.Element) && reader.Name.Equals(XML_ELEMENT_PROPERTY) && !reader.IsEmptyElement && reader.HasAttributes)
                            {
                                String name = getNameAttribute(reader);
                                if (name == svnProperty)
                                {
                                    // The reader is still on the name attribute at this point;
                                    // getNextText moves it back to the element before reading.
                                    value = getNextText(reader);
                                }
                            }
                        }
                    }
                    catch
                    {
                        m_state |= State.WARNING_PROPGET_NOT_READ;
                    }
                    finally
                    {
                        // Adding in finally gives every listed property an entry, holding the
                        // fallback text when the command or the parsing failed.
                        m_svnPropget.Add(svnProperty, value);
                    }
                }
            }
        }

        /// <summary>
        /// When a name attribute is found, the reader is left positioned on it. When there is none,
        /// an empty string is returned after all attributes have been stepped through.
        /// </summary>
        private String getNameAttribute(XmlReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name.Equals(XML_ATTRIBUTE_NAME))
                { 
                    return reader.Value;
                }
            }
            return "";
        }

        private String getNextText(XmlReader reader)
        {
            // MoveToContent moves from an attribute back to its owning element, after which
            // ReadString returns that element's text content.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.Name == XML_ELEMENT_PROPERTY)
            {
                return reader.ReadString();
            }
            return "";
        }

        /// <summary>
        /// Runs svn synchronously and returns all of its standard output. The result is an empty
        /// string if the process cannot be started or reading fails. Standard error is not
        /// redirected, so svn's error messages never appear in the result.
        /// </summary>
        private String executeCommandSync(string commandString)
        {
            string result = "";
            Process process = new Process();
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo(SVN_EXECUTABLE, commandString);
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;
                process.StartInfo = processStartInfo;
                process.Start();

                // ReadToEnd blocks until svn closes its output stream, which is how this method
                // waits for the command to finish.
                result = process.StandardOutput.ReadToEnd();
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Close releases the process resources on every path, including after a failed
                // start.
                process.Close();
            }
            return result;
        }
    }
}
