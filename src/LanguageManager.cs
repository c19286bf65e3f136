using System.Resources;

namespace SVNAddIn
{
    /// <summary>
    /// Gives the add-in's texts by name, from Strings.resx.
    /// </summary>
    static class LanguageManager
    {
        private static ResourceManager m_resourceManager = new ResourceManager("SVNAddIn.Strings", typeof(LanguageManager).Assembly);

        public static string getString(string name)
        {
            return m_resourceManager.GetString(name);
        }
    }
}
