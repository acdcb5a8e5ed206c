// Stand-in for the nodes' host program SDK (Thermo.Magellan.Utilities): the server's folders, written from the 008 nodes' calls.
using System;
using System.IO;

namespace Thermo.Magellan.Utilities
{
    public static class ServerConfiguration
    {
        private static string _toolsDirectory;

        /// <summary>
        /// The folder of the external tools the nodes start; by default "Tools" beside the host
        /// program. The host may set another.
        /// </summary>
        public static string ToolsDirectory
        {
            get { return _toolsDirectory ?? Path.Combine(AppContext.BaseDirectory, "Tools"); }
            set { _toolsDirectory = value; }
        }
    }
}
