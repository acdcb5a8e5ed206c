// Stand-in for the instrument vendor's CommonCore data SDK (raw-file container).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>
    /// Raw files being written in this process: the raw-file writer and the device writers of one path share one
    /// model; whoever saves writes the whole model to disk.
    /// </summary>
    internal static class RawFileSessions
    {
        private static readonly Dictionary<string, Session> Open = new Dictionary<string, Session>(StringComparer.OrdinalIgnoreCase);

        internal class Session
        {
            public string Path;
            public RawFileModel Model;
            public int Users;
        }

        public static bool IsOpen(string path)
        {
            lock (Open) return Open.ContainsKey(System.IO.Path.GetFullPath(path));
        }

        /// <summary>Joins the session of the path, starting one (from the file on disk, or from the given new model).</summary>
        public static Session Attach(string path, RawFileModel newModel)
        {
            string full = System.IO.Path.GetFullPath(path);
            lock (Open)
            {
                Session s;
                if (!Open.TryGetValue(full, out s))
                {
                    s = new Session { Path = full, Model = newModel ?? RawFileFormat.Load(full) };
                    Open[full] = s;
                }
                s.Users++;
                return s;
            }
        }

        public static void Save(Session s)
        {
            lock (s)
            {
                RawFileFormat.Save(s.Model, s.Path);
            }
        }

        public static void Detach(Session s)
        {
            lock (Open)
            {
                s.Users--;
                if (s.Users <= 0) Open.Remove(s.Path);
            }
        }
    }
}
