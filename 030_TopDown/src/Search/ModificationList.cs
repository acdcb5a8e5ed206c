/*
 * Wraps any ICollection of modification identifiers and forwards every collection member to it,
 * adding parsing from and formatting to a comma-separated text of set:id tokens. ToString writes
 * the same form that CreateFromString reads, so a list round-trips when set names hold no comma or
 * colon.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;

namespace TopDown.Search
{
    public class ModificationList : ICollection<IModificationIdentifier>
    {
        private ICollection<IModificationIdentifier> _modificationList;

        /// <summary>
        /// With the default constructor or a null argument the backing store is an empty array, so
        /// IsReadOnly reports true and Add or Clear throw NotSupportedException.
        /// </summary>
        public ModificationList()
        {
            _modificationList = new IModificationIdentifier[0];
        }

        /// <summary>
        /// A non-null collection is kept by reference, not copied, so adds and removes through this
        /// list change the caller's collection too.
        /// </summary>
        public ModificationList(ICollection<IModificationIdentifier> modificationList)
        {
            if (modificationList == null)
            {
                _modificationList = new IModificationIdentifier[0];
            }
            else
            {
                _modificationList = modificationList;
            }
        }

        /// <summary>
        /// Example: "35,ABC:21" yields (PSI-MOD, 35) and (ABC, 21); a null or empty string yields
        /// an empty list backed by an array.
        /// </summary>
        public static ModificationList CreateFromString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new ModificationList(new IModificationIdentifier[0]);
            }

            List<IModificationIdentifier> modifications = new List<IModificationIdentifier>();

            // Empty tokens are dropped, so "1,,2" gives two identifiers and a trailing comma is
            // ignored.
            string[] tokens = value.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < tokens.Length; i++)
            {
                // A token without a colon falls back to the PSI-MOD set.
                string set = "PSI-MOD";
                string idString;
                if (tokens[i].Contains(":"))
                {
                    // Only the first colon splits set from id, so any later colon stays in the id
                    // text and makes parsing fail.
                    var off = tokens[i].IndexOf(":");
                    set = tokens[i].Substring(0, off);
                    idString = tokens[i].Substring(off + 1);
                }
                else
                {
                    idString = tokens[i];
                }
                // One unparsable id aborts the whole string; no partial list is returned.
                if (!int.TryParse(idString, out int id))
                {
                    throw new TopDownException("Can't parse modification identifiers from: " + value + ".");
                }

                modifications.Add(new ModificationIdentifier(set, id));
            }
            return new ModificationList(modifications);
        }
        #region getters
        public int Count => _modificationList.Count;

        public bool IsReadOnly => _modificationList.IsReadOnly;

        public override string ToString()
        {
            return string.Join(",", _modificationList.Select(m => $"{m.ModificationSetId}:{m.ModificationId}"));
        }
        #endregion

        #region adders
        public void Add(IModificationIdentifier item)
        {
            _modificationList.Add(item);
        }

        public void Clear()
        {
            _modificationList.Clear();
        }
        #endregion

        #region deleters
        public bool Contains(IModificationIdentifier item)
        {
            return _modificationList.Contains(item);
        }

        public void CopyTo(IModificationIdentifier[] array, int arrayIndex)
        {
            _modificationList.CopyTo(array, arrayIndex);
        }

        public IEnumerator<IModificationIdentifier> GetEnumerator()
        {
            return _modificationList.GetEnumerator();
        }

        public bool Remove(IModificationIdentifier item)
        {
            return _modificationList.Remove(item);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _modificationList.GetEnumerator();
        }
        #endregion
    }
}
