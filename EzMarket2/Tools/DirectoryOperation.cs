using System.Diagnostics;

namespace EzMarket.Tools
{
    public static class DirectoryOperation
    {
        public static void OpenExplorer(string directory)
        {
            Process.Start("explorer.exe", "\"" + directory + "\"");
        }
    }
}
