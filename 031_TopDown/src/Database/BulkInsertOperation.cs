/*
 * Writes instrument data and search results to the database through an NHibernate stateless
 * session. Each domain object is wrapped in its Nh entity and inserted, and the generated id is
 * copied back so that child rows inserted next can reference it. For this reason parents are
 * always inserted before their children. Chemical proteoforms, protein entries, isoforms and
 * proteoform–isoform pairs are deduplicated instead of inserted blindly. Each lookup tries an
 * in-memory dictionary of known ids first, then a database query, and inserts only when both miss,
 * recording the resulting id in the dictionary.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using TopDown.Database.NHibernateEntities;
using TopDown.Database.ProteomicsDataSet;
using TopDown.Database.ProteoformMapping;
using TopDown.InstrumentData;
using TopDown.Results;
using ChargeStateTarget = TopDown.TargetObservedChargeStateMapping;
using TopDown.Proteomics;

namespace TopDown.Database
{
    using System;
    using System.Linq;
    using Interfaces;
    using NHibernate;
    using NHibernate.Transform;
    using ChemicalProteoformNh = Database.ProteoformMapping.ChemicalProteoformNh;
    using ChemicalProteoformFeatureNh = Database.ProteoformMapping.ChemicalProteoformFeatureNh;
    using ProteinEntryNh = Database.ProteoformMapping.ProteinEntryNh;
    using ProteinIsoformNh = Database.ProteoformMapping.ProteinIsoformNh;
    using CrossReferenceNh = Database.ProteoformMapping.CrossReferenceNh;
    using IsoformProteinFeatureNh = Database.ProteoformMapping.IsoformProteinFeatureNh;
    using BiologicalProteoformNh = Database.ProteoformMapping.BiologicalProteoformNh;
    using BiologicalProteoformFeatureNh = Database.ProteoformMapping.BiologicalProteoformFeatureNh;

    /// <summary>
    /// The four dictionaries at the end of the class make each instance stateful. Every call on one
    /// instance shares the ids resolved by earlier calls, and this class never clears them.
    /// </summary>
    internal class BulkInsertOperation
    {
        #region Private

        internal void BulkInsertSpectrumAux(IStatelessSession statelessSession, int processingRunId, Spectrum spectrum)
        {
            // The wrapper carries the processing run id, so the spectrum row is tied to that run.
            var spectrumNh = SpectrumNh.Wrap(spectrum, processingRunId);
            statelessSession.Insert(spectrumNh);
            // Insert assigns the generated key to spectrumNh. Copying it onto the domain spectrum
            // lets later inserts elsewhere refer to this spectrum by id.
            spectrum.Id = spectrumNh.Id;

            foreach (var scanHeaderData in spectrum.ScanHeaders)
            {
                // Each scan-header link row points at spectrumNh, so the spectrum must be inserted
                // first or the link would carry no id.
                statelessSession.Insert(ScanHeaderToSpectrumNh.Wrap(scanHeaderData, spectrumNh));
            }

            foreach (var spectrumDataArray in spectrum.DataArrays)
            {
                // Data arrays are inserted as rows owned by the spectrum, after the spectrum for
                // the same reason as the scan-header links.
                statelessSession.Insert(SpectrumDataArrayNh.Wrap(spectrumNh, spectrumDataArray));
            }
        }

        internal void BulkInsertNeutralMassAux(IStatelessSession statelessSession, int processingRunId, NeutralMass neutralMass)
        {
            var neutralMassNh = NeutralMassNh.Wrap(neutralMass, processingRunId);
            statelessSession.Insert(neutralMassNh);
            // The id goes back onto the neutral mass before its observations are written, and
            // their wrappers reference neutralMassNh.
            neutralMass.Id = neutralMassNh.Id;

            // A neutral mass with a null observation collection is stored alone, with no
            // charge-state rows.
            if (neutralMass.ChargeStateObservations != null)
            {
                foreach (var m in neutralMass.ChargeStateObservations)
                {
                    var m2 = ChargeStateObservationNh.Wrap(neutralMassNh, m);
                    statelessSession.Insert(m2);
                    // Each observation gets its own generated id back, so later code can link to
                    // individual charge states.
                    m.Id = m2.Id;
                }
            }
        }

        /// <summary>
        /// The observation is linked through a dummy NeutralMassNh built only from
        /// observation.NeutralMass.Id. That id must already be set, for example by
        /// BulkInsertNeutralMassAux, or the row points at an unset key.
        /// </summary>
        internal void BulkInsertChargeStateObservationAux(IStatelessSession statelessSession, ChargeStateObservation observation)
        {
            // This is technically not in the database logic implementation and can't be called to bulk insert.
            // This dummy neutral mass will need to be updated in an operation to work.

            statelessSession.Insert(ChargeStateObservationNh.Wrap(NeutralMassNh.CreateDummy(observation.NeutralMass.Id), observation));
        }

        internal void BulkInsertTargetAux(IStatelessSession statelessSession, int processingRunId, Target target)
        {
            var targetNh = TargetNh.Wrap(target, processingRunId);
            statelessSession.Insert(targetNh);
            // The target id is copied back before its mappings are written, so callers can
            // reference the target afterwards.
            target.Id = targetNh.Id;

            foreach (var m in target.Mappings)
            {
                // Mapping rows reference targetNh. Their generated ids are not copied back onto
                // the mapping objects.
                var m2 = TargetObservedChargeStateMappingNh.Wrap(targetNh, m);
                statelessSession.Insert(m2);
            }
        }

        public void BulkInsertTargets(InstrumentData.DataFile dataFile, ProcessingRun processingRun, IEnumerable<Target> targets)
        {
        }

        /// <summary>
        /// Each target is inserted with its mappings in enumeration order. An empty sequence writes
        /// nothing.
        /// </summary>
        internal void BulkInsertTargetsAux(IStatelessSession statelessSession, int processingRunId, IEnumerable<Target> targets)
        {
            foreach (var t in targets)
                BulkInsertTargetAux(statelessSession, processingRunId, t);
        }

        /// <summary>
        /// Delegates to SaveBulkHits, which resolves proteoforms through the deduplication caches
        /// held by this instance.
        /// </summary>
        internal void BulkInsertAnalysisAux(IStatelessSession statelessSession, ProcessingRun processingRun, ICollection<FragmentCoverage> fragmentCoverages)
        {
            SaveBulkHits(fragmentCoverages, processingRun, statelessSession);
        }

        internal void BulkInsertQuantHits(IStatelessSession statelessSession, IEnumerable<QuantHit> quantHits)
        {
            foreach (var m in quantHits)
            {
                // Quant hits are inserted one by one with no deduplication and no id copied back.
                statelessSession.Insert(QuantHitNh.Wrap(m));
            }
        }

        internal void BulkInsertQualitativeResults(IStatelessSession statelessSession, IEnumerable<QualitativeResult> results)
        {
            foreach (var q in results)
            {
                // Qualitative results follow the same pattern: one insert each, no id copied back.
                statelessSession.Insert(QualitativeResultNh.Wrap(q));
            }
        }

        internal void BulkInsertDataFile(IStatelessSession statelessSession, InstrumentData.DataFile dataFile)
        {
            var dataFileNh = DataFileNh.Wrap(dataFile);
            statelessSession.Insert(dataFileNh);
            // The data file id is copied back first because each scan-header wrapper references
            // dataFileNh.
            dataFile.Id = dataFileNh.Id;

            // Save Scan Headers.
            foreach (var item in dataFile.ScanHeaders)
            {
                var scanHeaderNh = ScanHeaderNh.Wrap(dataFileNh, item);
                statelessSession.Insert(scanHeaderNh);
                // Scan headers receive their database ids, which other rows can then use to point
                // at a specific scan.
                item.Id = scanHeaderNh.Id;
            }
        }

        /// <summary>
        /// For each coverage, the coverage row is written first, then its hits, then its matching
        /// fragments, and under each fragment its observed ion matches. Every child wrapper takes
        /// its parent Nh entity, so this order follows the references.
        /// </summary>
        private void SaveBulkHits(ICollection<FragmentCoverage> fragmentCoverages, ProcessingRun processingRun, IStatelessSession statelessSession)
        {
            foreach (var coverage in fragmentCoverages)
            {
                // upsert fragment coverage
                var coverageNh = Database.ProteomicsDataSet.FragmentCoverageNh.Wrap(coverage, processingRun.Id);
                // The coverage row is stamped with processingRun.Id, so the run must already have
                // an id.
                statelessSession.Insert(coverageNh);
                coverage.Id = coverageNh.Id;

                foreach (var hit in coverage.Hits)
                {
                    // Insert, or traverse if primary key (2 col) already exists.
                    var proteoform = HandleProteoformDeduplication(ChemicalProteoform.FromResult(hit.Proteoform.Proteoform), statelessSession);

                    // A hit references the proteoform returned by deduplication. Hits that share a
                    // proteoform, within this call or across earlier calls on this instance, point
                    // at one proteoform row.
                    var hitNh = Database.ProteomicsDataSet.HitNh.Wrap(coverageNh, proteoform, hit);
                    statelessSession.Insert(hitNh);
                }

                foreach (var matchingFragment in coverage.MatchingFragments)
                {
                    var fragmentNh = Database.ProteomicsDataSet.MatchingTheoreticalFragmentNh.Wrap(coverageNh, matchingFragment);
                    // The fragment is inserted before its ion matches because each match wraps
                    // fragmentNh.
                    statelessSession.Insert(fragmentNh);
                    
                    foreach (var observedIonMatchData in matchingFragment.Matches)
                    {
                        statelessSession.Insert(Database.ProteomicsDataSet.ObservedIonMatchNh.Wrap(fragmentNh, observedIonMatchData));
                    }
                }
            }
        }

        /// <summary>
        /// The bulk insert of chemical proteoforms is non-trivial, so this function emerged. It's only used in the context of
        /// quant hits association when the proteoform is first recognized in this context.
        /// </summary>
        /// <param name="statelessSession"></param>
        /// <param name="proteoform"></param>
        public void BulkInsertChemicalProteoform(IStatelessSession statelessSession, ChemicalProteoform proteoform)
        {
            // Only the proteoform id is copied back here. Entry, isoform and biological proteoform
            // ids are set inside the upsert helpers.
            var proteoformNh = HandleProteoformDeduplication(proteoform, statelessSession);
            proteoform.Id = proteoformNh.Id;
        }

        private ChemicalProteoformNh HandleProteoformDeduplication(ChemicalProteoform proteoform, IStatelessSession statelessSession)
        {
            // Biological proteoforms are materialized into a list before the proteoform upsert,
            // and each is then resolved to its entry, isoform and pair rows.
            var biologicalProteoforms = proteoform.GetBiologicalProteoforms().ToList();

            // Upsert internally handles upsert of the form/mod part and of the protein/isoform part.
            bool haveSeenBefore;
            var proteoformNh = UpsertProteoform(proteoform, statelessSession, out haveSeenBefore);

            foreach (var biologicalProteoform in biologicalProteoforms)
            {
                // UpsertIsoform needs protein, so we need to do this before we try up upserting the isoform in the case
                // that the protein has never been seen before.
                var isoform = (ProteinIsoform)biologicalProteoform.Isoform;
                var entry = (ProteinEntry)isoform.ProteinEntry;
                var startIndex = biologicalProteoform.StartIndex;
                var endIndex = biologicalProteoform.EndIndex;
                
                // Handle isoform upserting (unique key constraint -- just need to know if it's already in db).

                ProteinEntryNh entryNh;
                ProteinIsoformNh isoformNh;
                // Check to see if the entry exists already.
                if (!UpsertEntry(entry, isoform, statelessSession, out entryNh, out isoformNh))
                {
                    // If we didn't have to insert the isoform within the UpsertEntry function, do that here.
                    UpsertIsoform(isoform, entryNh, statelessSession, out isoformNh);
                }

                // isoformNh comes from UpsertEntry when it inserted a new entry, otherwise from
                // UpsertIsoform. The pair upsert does its own dedup, so a pair seen before is only
                // given its existing id.
                UpsertProteoformIsoformPair(proteoformNh, isoformNh, biologicalProteoform, startIndex, endIndex, biologicalProteoform.AppliedSequenceFeatures, statelessSession);
            }

            return proteoformNh;
        }

        /// <summary>
        /// Simply upserting the proteoform but we need to know if we have seen it before because we need to skip inserting
        /// the mappings to the proteins if we have.
        /// </summary>
        /// <param name="proteoform"></param>
        /// <param name="statelessSession"></param>
        /// <param name="haveSeenBefore"></param>
        /// <returns></returns>
        private ChemicalProteoformNh UpsertProteoform(ChemicalProteoform proteoform, IStatelessSession statelessSession, out bool haveSeenBefore)
        {
            // The cache key joins sequence, hash code and the string forms of both terminal
            // modifications. For sequence "PEPTIDE", hash code 42 and no terminal modifications,
            // the key is "PEPTIDE-42--", because null formats as an empty string.
            var proteoformHashCode = GetProteoformHashCode(proteoform);

            ChemicalProteoformNh db = null;
            // A cache hit costs no query. The dummy carries only the cached id, which is all the
            // callers read from it.
            if (_proteoforms.ContainsKey(proteoformHashCode))
            {
                // If in the dictionary, the key will be the database, but we wrap as NH entity to avoid the null check in main function.
                db = ChemicalProteoformNh.CreateDummyProteoform(_proteoforms[proteoformHashCode]);
            }
            else
            {
                // The database match requires equal hash code and sequence, then narrows on the
                // terminal modifications below.
                var query = statelessSession.QueryOver<ChemicalProteoformNh>()
                    .Where(p => p.HashCode == proteoform.HashCode)
                    .Where(p => p.Sequence == proteoform.Sequence);

                if (proteoform.NTerminalModification != null)
                {
                    query = query
                        .Where(p => p.NTerminalModificationSetId == proteoform.NTerminalModification.ModificationSetId)
                        .Where(p => p.NTerminalModificationId == proteoform.NTerminalModification.ModificationId);
                }
                else
                {
                    // With no N-terminal modification, only rows whose N-terminal modification set
                    // id is null match.
                    query = query
                        .Where(p => p.NTerminalModificationSetId == null);
                }

                if (proteoform.CTerminalModification != null)
                {
                    query = query
                        .Where(p => p.CTerminalModificationSetId == proteoform.CTerminalModification.ModificationSetId)
                        .Where(p => p.CTerminalModificationId == proteoform.CTerminalModification.ModificationId);
                }
                else
                {
                    // Same rule for the C terminus: a missing modification matches only rows with
                    // a null set id.
                    query = query
                        .Where(p => p.CTerminalModificationSetId == null);
                }

                // Selecting only the id as a nullable int returns null when no row matches, which
                // is the signal to insert.
                var previouslyInsertedProteoformId = query.Select(p => p.Id).SingleOrDefault<int?>();
                if (previouslyInsertedProteoformId != null)
                {
                    db = ChemicalProteoformNh.CreateDummyProteoform(previouslyInsertedProteoformId.Value);
                }
            }
            
            // Getting an NH-wrapped dummy instead of a conditional may save a query but will instantiate more memory for the dummies.

            if (db == null)
            {
                // A new proteoform is inserted along with its modification rows, and its fresh id
                // is cached under the same key used for lookup.
                var dbElement = ChemicalProteoformNh.Wrap(proteoform);
                InsertProteoform(dbElement, statelessSession);
                _proteoforms.Add(proteoformHashCode, dbElement.Id);
                haveSeenBefore = false;
                return dbElement;
            }
            // Reaching here with an uncached key means the row was found by query. Caching it
            // means the next lookup of this proteoform skips the database.
            if (!_proteoforms.ContainsKey(proteoformHashCode))
            {
                _proteoforms.Add(proteoformHashCode, db.Id);
            }

            haveSeenBefore = true;
            return db;
        }

        /// <summary>
        /// Returns true only when the entry was new, in which case its isoform has also been
        /// inserted and isoformNh is set. Returns false when the entry already existed; isoformNh
        /// is then null and the caller must resolve the isoform with UpsertIsoform.
        /// </summary>
        private bool UpsertEntry(ProteinEntry entry, ProteinIsoform isoform, IStatelessSession statelessSession, out ProteinEntryNh entryNh, out ProteinIsoformNh isoformNh)
        {
            ProteinEntryNh db = null;
            // Entries are cached by accession number, so two entries with the same accession
            // resolve to one row.
            if (_entries.ContainsKey(entry.AccessionNumber))
            {
                db = ProteinEntryNh.CreateDummyEntry(_entries[entry.AccessionNumber]);
            }
            else
            {
                var accessionNumber = entry.AccessionNumber;
                var dbId = statelessSession.QueryOver<ProteinEntryNh>()
                    .Where(e => e.AccessionNumber == accessionNumber)
                    .Select(e => e.Id)
                    .SingleOrDefault<int?>();
                if (dbId != null)
                {
                    // dbId is known to be non-null here, so the conversion just unwraps it.
                    db = ProteinEntryNh.CreateDummyEntry(Convert.ToInt32(dbId));
                }
            }

            if (db == null)
            {
                entryNh = ProteinEntryNh.Wrap(entry);
                // A brand-new entry cannot already own isoforms, so the isoform is inserted
                // directly without a lookup.
                isoformNh = ProteinIsoformNh.Wrap(isoform, entryNh);

                statelessSession.Insert(entryNh);
                statelessSession.Insert(isoformNh);
                entry.Id = entryNh.Id;
                isoform.Id = isoformNh.Id;

                // Cross references and isoform features are written only when the entry is new,
                // after the rows they reference.
                foreach (var xRef in entry.CrossReferences)
                    statelessSession.Insert(CrossReferenceNh.Wrap(xRef, entryNh));

                if (isoform.Features != null)
                    foreach (var feature in isoform.Features)
                        statelessSession.Insert(IsoformProteinFeatureNh.Wrap(feature, isoformNh)); // these features are often shared

                // The key uses entryNh.Id, which is only set after the insert above. It matches
                // the format UpsertIsoform builds: entry id 7 and sequence "MKV" give "7-MKV".
                var isoformHash = GetIsoformHashCode(isoform, entryNh);

                // bonus step insert into dictionaries
                _entries.Add(entry.AccessionNumber, entryNh.Id);
                // These Add calls cannot meet an existing key, since the entry was missing from
                // the cache and the database.
                _isoforms.Add(isoformHash, isoformNh.Id);

                return true;
            }

            // An existing entry's id is copied onto the domain object, but no cross references are
            // inserted for it.
            entry.Id = db.Id;
            if (!_entries.ContainsKey(entry.AccessionNumber))
            {
                _entries.Add(entry.AccessionNumber, db.Id);
            }

            // If this is false, we need to call UpsertIsoform to do exactly what is in the parenthesis if clause.
            entryNh = db;
            // The null isoform together with the false return tells HandleProteoformDeduplication
            // to call UpsertIsoform.
            isoformNh = null;
            return false;
        }

        private void UpsertIsoform(ProteinIsoform isoform, ProteinEntryNh databaseEntry, IStatelessSession statelessSession, out ProteinIsoformNh isoformNh)
        {
            // The key ties the isoform to its entry's database id, so the same sequence under two
            // entries gives two isoforms.
            var isoformHashCode = GetIsoformHashCode(isoform, databaseEntry);

            ProteinIsoformNh db = null;
            if (_isoforms.ContainsKey(isoformHashCode))
            {
                db = ProteinIsoformNh.CreateDummyIsoform(_isoforms[isoformHashCode]);
            }
            else
            {
                var isoformUnmodifiedSequence = isoform.Sequence;

                // The query matches on the entry reference and the sequence. The entry can be a
                // dummy holding only an id.
                var dbId = statelessSession.QueryOver<ProteinIsoformNh>()
                    .Where(p => p.Entry == databaseEntry)
                    .Where(p => p.Sequence == isoformUnmodifiedSequence)
                    .Select(p => p.Id)
                    .SingleOrDefault<int?>();
                if (dbId != null)
                {
                    db = ProteinIsoformNh.CreateDummyIsoform(Convert.ToInt32(dbId));
                }
            }

            if (db == null)
            {
                // Features are inserted only for an isoform that was not found. An existing
                // isoform keeps whatever features it already has.
                isoformNh = ProteinIsoformNh.Wrap(isoform, databaseEntry);
                isoformNh.Entry = databaseEntry;

                statelessSession.Insert(isoformNh);
                isoform.Id = isoformNh.Id;

                if (isoform.Features != null)
                    foreach (var feature in isoform.Features)
                        statelessSession.Insert(IsoformProteinFeatureNh.Wrap(feature, isoformNh));

                // bonus step insert into dictionary
                _isoforms.Add(isoformHashCode, isoformNh.Id);
            }
            else
            {
                // A found isoform only gets its id back, and is cached if it was located by query.
                isoform.Id = db.Id;
                
                if (!_isoforms.ContainsKey(isoformHashCode))
                {
                    _isoforms.Add(isoformHashCode, db.Id);
                }

                isoformNh = db;
            }
        }

        private void UpsertProteoformIsoformPair(ChemicalProteoformNh proteoform, ProteinIsoformNh isoform, TopDown.Search.BiologicalProteoform biologicalProteoform, int startIndex, int endIndex, ICollection<IProteinFeature> appliedSequenceFeatures, IStatelessSession statelessSession)
        {
            // Pair keys join the two database ids, so both the proteoform and the isoform must be
            // resolved first.
            var pairHashCode = GetProteoformIsoformPairHashCode(proteoform, isoform);

            if (_pairs.ContainsKey(pairHashCode))
            {
                // A cached pair only gets its id back, so its feature rows are not inserted a
                // second time.
                biologicalProteoform.Id = _pairs[pairHashCode];
                return;
            }

            // The match uses the two entity references; the description and index fields are not
            // compared.
            var db = statelessSession.QueryOver<BiologicalProteoformNh>().Where(p => p.Isoform == isoform).Where(p => p.Proteoform == proteoform).Select(p => p.Id).SingleOrDefault<int?>();
            if (db == null)
            {
                var bio = new BiologicalProteoformNh
                {
                    Isoform = isoform,
                    Proteoform = proteoform,
                    IsEndogenousCleavage = biologicalProteoform.IsEndogenousCleavage,
                    Description = biologicalProteoform.Description,
                    StartIndex = startIndex,
                    EndIndex = endIndex
                };

                statelessSession.Insert(bio);

                // Applied features are written only for a newly inserted pair, after the pair so
                // they can reference bio.
                if (appliedSequenceFeatures != null)
                    foreach (var aaf in appliedSequenceFeatures)
                        statelessSession.Insert(BiologicalProteoformFeatureNh.Wrap(aaf, bio));

                // bio.Id was assigned by the insert and becomes the value stored below.
                db = bio.Id;
            }

            biologicalProteoform.Id = db.Value;
            // Add is reached only after the cache miss above, so the key is new.
            _pairs.Add(pairHashCode, db.Value);
        }

        private string GetProteoformIsoformPairHashCode(ChemicalProteoformNh proteoform, ProteinIsoformNh isoform)
        {
            // A proteoform with id 15 and an isoform with id 3 give "15-3".
            return string.Format("{0}-{1}", proteoform.Id, isoform.Id);
        }

        private string GetIsoformHashCode(ProteinIsoform isoform, ProteinEntryNh databaseEntry)
        {
            return string.Format("{0}-{1}", databaseEntry.Id, isoform.Sequence);
        }

        private string GetProteoformHashCode(ChemicalProteoform proteoform)
        {
            // Null terminal modifications format as empty text. This key must stay identical
            // between lookup and insert in UpsertProteoform.
            return string.Format("{0}-{1}-{2}-{3}", proteoform.Sequence, proteoform.HashCode, proteoform.NTerminalModification, proteoform.CTerminalModification);
        }

        private void InsertProteoform(ChemicalProteoformNh proteoform, IStatelessSession statelessSession)
        {
            statelessSession.Insert(proteoform);

            // Modification rows go in after the proteoform so they can reference its id. An
            // unmodified proteoform is wrapped with a null list and has none.
            foreach (var m in proteoform.Modifications ?? new List<ChemicalProteoformFeatureNh>())
            {
                statelessSession.Insert(m);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Maps accession number to entry id.
        /// </summary>
        readonly Dictionary<string, int> _entries = new Dictionary<string, int>();
        /// <summary>
        /// Maps "entryId-sequence" to isoform id.
        /// </summary>
        readonly Dictionary<string, int> _isoforms = new Dictionary<string, int>();
        /// <summary>
        /// Maps the proteoform key from GetProteoformHashCode to proteoform id.
        /// </summary>
        readonly Dictionary<string, int> _proteoforms = new Dictionary<string, int>();
        /// <summary>
        /// Maps "proteoformId-isoformId" to biological proteoform id.
        /// </summary>
        readonly Dictionary<string, int> _pairs = new Dictionary<string, int>();

        #endregion
    }
}
