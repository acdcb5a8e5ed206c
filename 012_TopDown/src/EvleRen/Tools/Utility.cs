using System.Diagnostics;

namespace EvleRen.Tools
{
    public static class Utility
    {
        /// <summary>
        /// Opens the file with the program the system associates with its type, for example a
        /// spreadsheet program for an .xlsx file.
        /// </summary>
        public static void LaunchDefaultApplication(string file)
        {
            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
        }
    }
}
