/*
 * Plain holder for three values: an owner string, a type string and a numeric version.
 */
#region

using System;

#endregion

namespace TopDown.IO
{
    public class PufMetaData
    {
        #region properties

        public string Owner { get; set; }
        public string Type { get; set; }
        public double Version { get; set; }

        #endregion
    }
}
