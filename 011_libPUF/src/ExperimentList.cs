using System;
using System.Collections.Generic;

namespace libPUF
{
    /// <summary>
    /// Experiments keyed by ID in a SortedList, so enumeration runs in ascending ID order.
    /// </summary>
    public class ExperimentList : PufData, System.Collections.ICollection, System.Collections.IEnumerable
    {
        private System.Collections.SortedList _hash;

        /// <summary>
        /// ExperimentList constructor. Creates a new ExperimentList that is empty.
        /// </summary>
        public ExperimentList()
        {
            this._hash = new System.Collections.SortedList();
        }

        /// <summary>
        /// Interal copy constructor, should not be called outside of libPUF.
        /// </summary>
        /// <param name="el">An ExperimentList object</param>
        public ExperimentList(ExperimentList el)
            : this()
        {
            // Each copy goes through Add, so it receives an ID that is free in this list and is
            // subscribed for ID changes.
            foreach (Experiment exp in el)
            {
                this.Add(new Experiment(exp));
            }
        }

        /// <summary>
        /// Delegate for telling that a Experiment is being removed.
        /// </summary>
        /// <param name="id">The ID number of the Experiment being removed</param>
        public delegate void ExperimentRemovedHandler(int id);
        public event ExperimentRemovedHandler ExperimentRemoved;

        public void experiment_ExperimentRemovedHandler(int id)
        {
        }

        /// <summary>
        /// Provides access to individual Experiment's in the collection by referencing the ID number.
        /// </summary>
        /// <param name="id">An integer ID number of a Experiment to be retrieved</param>
        public Experiment this[int id]
        {
            get
            {
                // Returns null for an unknown id.
                return (Experiment)this._hash[id];
            }
        }

        /// <summary>
        /// Adds a given Experiment object to this collection.
        /// </summary>
        /// <param name="exp">The experiment to add to the set</param>
        /// <returns>Returns the ID of the newly added Experiment.</returns>
        public int Add(Experiment exp)
        {
            // The ID is fixed before this list subscribes, so this list's handler never rekeys an
            // entry it does not yet hold. Lists that already hold the experiment do receive
            // IDChanged.
            exp.ID = this.findSafeID(exp.ID);
            this._hash.Add(exp.ID, exp);

            exp.IDChanged += new Experiment.IDChangeHandler(exp_IDChanged);

            return exp.ID;
        }

        /// <summary>
        /// Moves the entry from the old key to the new one. Add throws ArgumentException if another
        /// experiment already uses newID.
        /// </summary>
        public void exp_IDChanged(Experiment sender, int oldID, int newID)
        {
            if (newID == oldID)
                return;
            this._hash.Add(newID, sender);
            this._hash.Remove(oldID);
        }

        /// <summary>
        /// Counts upward from startID to the first unused key. Example: with 1, 2 and 3 present and
        /// a start of 2, it returns 4.
        /// </summary>
        private int findSafeID(int startID)
        {
            int id = startID;
            while (true)
            {
                if (this._hash.ContainsKey(id))
                {
                    id++;
                }
                else
                {
                    return id;
                }
            }
        }

        #region ICollection Members

        /// <summary>
        /// Gets the number of Experiment objects in this collection.
        /// </summary>
        public int Count
        {
            get { return this._hash.Count; }
        }

        /// <summary>
        /// Gets a value that indicates whether the ExperimentSet is synchronized. Currently, the set returns false.
        /// </summary>
        public bool IsSynchronized
        {
            get { return this._hash.IsSynchronized; }
        }

        /// <summary>
        /// Returns the object used to syncrhonize access to the ExperimentSet. You can use SyncRoot to enable your own synchronization of this object,
        /// even if the object itself does not provide it automatically.
        /// </summary>
        public object SyncRoot
        {
            get { return this._hash.SyncRoot; }
        }

        /// <summary>
        /// Method that copies the contents of an array into this ExperimentSet object.
        /// </summary>
        /// <param name="a">The array the set's values will be copied into</param>
        /// <param name="i">The staring index</param>
        public void CopyTo(Array a, int i)
        {
            // Copies DictionaryEntry pairs of id and Experiment, not bare Experiment objects.
            this._hash.CopyTo(a, i);
        }
        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Exposes an enumerator object to enable enumeration through the Experiment objects.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return this._hash.Values.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Removes a Experiment from the collection
        /// </summary>
        /// <param name="id">The ID number of the Experiment to remove.</param>
        public void Remove(int id)
        {
            ((Experiment)this._hash[id]).IDChanged -= new Experiment.IDChangeHandler(this.exp_IDChanged);
            // Listeners are notified while the experiment is still in the list. An unknown id
            // fails earlier, on the cast.
            if (this.ExperimentRemoved != null)
                this.ExperimentRemoved(id);
            this._hash.Remove(id);            
        }
        
        /// <summary>
        /// Test of whether the ID number exists
        /// </summary>
        /// <param name="id">Experiment ID number to test</param>
        /// <returns>True if the ID number exists, false if not.</returns>
        public bool Contains(int id) { return this._hash.Contains(id); }

        /// <summary>
        /// Returns an ICollection containin the Experiment hash objects in this collection.
        /// </summary>
        public System.Collections.ICollection Experiments { get { return this._hash.Values; } }

        /// <summary>
        /// Returns an ICollection containing the ID numbers of the Experiments stored by this collection.
        /// </summary>
        public System.Collections.ICollection IDs { get { return this._hash.Keys; } }

        /// <summary>
        /// Disposes every contained experiment before clearing the list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this._hash != null)
            {
                foreach (Object o in this._hash.Values)
                {
                    ((Experiment)o).Dispose();
                }

                this._hash.Clear();
            }

            this._hash = null;

            base.Dispose(disposing);
        }
    }
}
