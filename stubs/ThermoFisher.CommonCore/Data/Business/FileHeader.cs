// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Header of a raw file: who made it, when, and what kind of file it is.</summary>
    public class FileHeader
    {
        public FileHeader()
        {
            WhoCreatedId = string.Empty;
            WhoModifiedId = string.Empty;
            FileDescription = string.Empty;
        }

        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public FileType FileType { get; set; }
        public int Revision { get; set; }
        public string WhoCreatedId { get; set; }
        public string WhoModifiedId { get; set; }
        public string FileDescription { get; set; }
    }
}
