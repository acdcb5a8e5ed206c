using System;
using System.Collections.Generic;
using TopDown;
using TopDown.Digestion;
using TopDown.Interfaces;
using TopDown.Proteomics;

namespace TopDown.Database
{
    public class ApcDatabaseLoader : INotifyProgressUpdated
    {

        #region Public Events

        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        #endregion Public Events

        #region Public Methods

        public void LoadCandidateWarehouse(IEntryProvider provider, ICandidateWarehouseLoader candidateWarehouseLoader, IExtendedInformationProvider informationProvider, bool autoGenerateCandidates = false)
        {
            LoadCandidateWarehouse(provider.GetProteinEntries(), provider.GetEntryCount(), candidateWarehouseLoader, informationProvider, autoGenerateCandidates);
        }

        public void LoadCandidateWarehouse(IEnumerable<ProteinEntry> entries, int totalEntries, ICandidateWarehouseLoader candidateWarehouseLoader, IExtendedInformationProvider informationProvider, bool autoGenerateCandidates = false)
        {
            // Batches are built lazily, so each one is loaded before the next is read.
            foreach (IEnumerable<ProteinEntry> batch in GenerateProteinIsoformBatches(entries, informationProvider, totalEntries, autoGenerateCandidates))
            {
                candidateWarehouseLoader.LoadProteinEntries(batch);
            }
        }

        #endregion Public Methods

        #region Private Methods

        private IEnumerable<IEnumerable<ProteinEntry>> GenerateProteinIsoformBatches(IEnumerable<ProteinEntry> entries, IExtendedInformationProvider infoProvider, int totalEntries, bool autoGenerateCandidates)
        {
            List<ProteinEntry> batch = new List<ProteinEntry>();
            
            // The cast runs even when generation is off, so infoProvider must always implement
            // ICoreInformationProvider.
            CandidateIsoformSequenceGenerator generator = new CandidateIsoformSequenceGenerator((ICoreInformationProvider)infoProvider);

            int progress = 0;
            foreach (ProteinEntry entry in entries)
            {
                if (autoGenerateCandidates)
                {
                    generator.PopulateSequences(entry);
                }
                batch.Add(entry);

                // Reports the count before this entry, so entries give 0 to n-1.
                UpdateProgress(progress++, totalEntries);

                // number of entries in each batch
                int NUM_ENTRIES_FOR_BATCH = 2000;

                if (batch.Count == NUM_ENTRIES_FOR_BATCH)
                {
                    // Yield a copy, because the list is cleared as soon as the loader asks for the
                    // next batch.
                    yield return new List<ProteinEntry>(batch);
                    batch.Clear();
                }
            }

            // Holds the remainder and is yielded even when empty, such as with no entries or an
            // exact multiple of 2000.
            yield return batch;
            // Runs only after the loader has taken the last batch.
            UpdateProgress(totalEntries, totalEntries);
        }

        private void UpdateProgress(int progress, int total)
        {
            if (ProgressUpdated != null)
            {
                ProgressUpdated(this, new ProgressUpdatedEventArgs(progress, total));
            }
        }

        #endregion Private Methods
    }
}
