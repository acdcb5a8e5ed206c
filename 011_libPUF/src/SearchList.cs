/*
 * Maps integer IDs to Search objects in a SortedList and keeps each key equal to its search's ID.
 * A NullSearch under ID 0 fills the table when it has no real searches: Add removes it before
 * storing and Remove puts it back once the table empties. Add subscribes to IDChanged so
 * renumbering moves the entry, and Remove unsubscribes and raises SearchRemoved before deleting.
 */
using System;
using System.Collections;

namespace libPUF
{
    public class SearchList : PufData, System.Collections.ICollection
    {
        public delegate void SearchRemovedHandler(int id);
        public event SearchRemovedHandler SearchRemoved;

        private System.Collections.SortedList _hash;
        private NullSearch _null_search;

        public SearchList()
        {
            _hash = new SortedList();
            _null_search = new NullSearch();

            _hash.Add(_null_search.ID, _null_search);
        }

        public SearchList(SearchList sl)
            : this()
        {
            foreach (Search search in sl)
                Add((Search) search.Clone());
        }

        public bool IsReadOnly
        {
            get
            {
                return _hash.IsReadOnly;
            }
        }

        public Search this[int ID]
        {
            get
            {
                return (Search) _hash[ID];
            }
        }

        public void Clear()
        {
            _hash.Clear();
        }

        public int Add(Search search)
        {
            // Compares the entry under key 0 by reference with this list's own NullSearch, and
            // removes it only when it is the sole entry.
            if (_hash.Count == 1 && _hash[0] == _null_search)
            {
                _hash.Remove(0);
            }

            // Moves the search to the next free ID at or above its own; e.g. with keys 1 and 2
            // taken, a search with ID 1 is stored as 3.
            search.ID = findSafeID(search.ID);
            _hash.Add(search.ID, search);

            // Subscribing after the insert keeps the renumbering above from reaching
            // search_IDChanged.
            search.IDChanged += new Search.IDChangeHandler(search_IDChanged);

            return search.ID;
        }

        public void search_IDChanged(Search sender, int oldID, int newID)
        {
            if (newID == oldID)
                return;
            // SortedList.Add throws on a taken key, which leaves the old entry in place, and since
            // this runs before the ID setter stores the value, it leaves the old ID too.
            _hash.Add(newID, sender);
            _hash.Remove(oldID);
        }

        public void search_SearchRemovedHandler(int Id)
        {

        }

        /// <summary>
        /// Returns startID if it is free, otherwise the next higher free key.
        /// </summary>
        private int findSafeID(int startID)
        {
            int ret = startID;
            while (true)
            {
                if (!_hash.ContainsKey(ret))
                    return ret;
                ret++;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return _hash.IsSynchronized;
            }
        }

        public int Count
        {
            get
            {
                return _hash.Count;
            }
        }

        public void CopyTo(Array array, int index)
        {
            _hash.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get
            {
                return _hash.SyncRoot;
            }
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates searches in ascending ID order, including the NullSearch when it is
            // stored.
            return _hash.Values.GetEnumerator();
        }

        /// <summary>
        /// An id that isn't present throws, because the lookup returns null before the unsubscribe.
        /// </summary>
        public void Remove(int id)
        {
            ((Search) _hash[id]).IDChanged -= new Search.IDChangeHandler(search_IDChanged);

            if (this.SearchRemoved != null)
                SearchRemoved(id);

            _hash.Remove(id);

            // refresh null search if we've removed the last search
            if (_hash.Count == 0)
            {
                _hash.Add(_null_search.ID, _null_search);
            }
        }

        public bool Contains(int id)
        {
            return _hash.Contains(id);
        }
        
        public System.Collections.ICollection Searches
        {
            get
            {
                return _hash.Values;
            }
        }

        public System.Collections.ICollection IDs
        {
            get
            {
                return _hash.Keys;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_hash != null)
                {
                    // Each stored search is disposed before the table is cleared.
                    foreach (Search search in _hash.Values)
                        search.Dispose();
                    _hash.Clear();
                }

                if (_null_search != null)
                    _null_search.Dispose();
            }
            _hash = null;
            _null_search = null;
            
            base.Dispose(disposing);
        }
    }
}
