/*
 * Assigns sequential integer IDs to protein sequences and stores each distinct sequence once, with
 * its title, as a FASTA entry. A repeated sequence gets the ID of its first occurrence. Known
 * sequences are looked up without locking, while a lock guards insertion so that IDs and list
 * entries stay in step.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Thermo.Magellan.Proteomics.FastaFileHandling;

namespace TopDown.Thermo.Discoverer
{
    public class ProteinCache
    {
        /// <summary>
        /// Static, so all ProteinCache instances share this one lock and their insertions are
        /// serialized together.
        /// </summary>
        private static readonly object Padlock = new object();
        private readonly ConcurrentDictionary<string, int> _proteinSeqHash;
        private int _proteinId;

        public ProteinCache()
        {
            Proteins = new List<Tuple<int, FastaEntryAssignmentBase>>();
            _proteinSeqHash = new ConcurrentDictionary<string, int>();
        }

        public List<Tuple<int, FastaEntryAssignmentBase>> Proteins
        {
            get;
            private set;
        }

        public int AddProtein(string title, string sequence)
        {
            if (_proteinSeqHash.ContainsKey(sequence) == false)
            {
                lock (Padlock)
                {
                    int existingIndex;
                    // Checked again under the lock because another thread may have added the same
                    // sequence after the first check; without it the sequence would get two IDs.
                    if (_proteinSeqHash.TryGetValue(sequence, out existingIndex))
                        return existingIndex;

                    // IDs start at 0 and rise by one per new sequence, so each ID equals that
                    // entry's position in Proteins.
                    var index = _proteinId;

                    Proteins.Add(
                        Tuple.Create(
                            index,
                            new FastaEntryAssignmentBase { FastaFileEntry = new FastaFileEntry(title, sequence) }
                                 )
                                );
                    _proteinSeqHash.TryAdd(sequence, index);
                    Interlocked.Increment(ref _proteinId);
                    return index;
                }
            }
            // A duplicate sequence returns its existing ID, and the new title is discarded.
            return _proteinSeqHash[sequence];
        }
    }
}
