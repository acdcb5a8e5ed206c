/*
 * Turns protein database files into isoform view models for annotation, and writes annotated view
 * models back out as protein databases. GenerateIsoformViewModelsInputFile picks a reader by file
 * extension: UniProt XML or FASTA, SQLite .psdb, ProForma .fastp, or mzIdentML. Each reader works
 * on a thread-pool thread and computes the monoisotopic mass of each isoform from its residues. It
 * drops isoforms heavier than maxIncludeMass and passes maxExpansionMass on to
 * IsoformViewModel.Create. ProForma strings are parsed by GenerateProteoformViewModel, and in
 * .fastp input each proteoform is aligned onto a reference sequence so that its modifications,
 * substitutions and trimmed ranges become protein features. WriteEntriesNew goes the other way:
 * GenerateProteinEntries rebuilds entries and proteoforms from the user's selections,
 * ConvertChemicalProteoform serialises each proteoform to ProForma, and the output extension
 * chooses the writer.
 */
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using SQLite;
using TopDown.Annotator.Shared.Models;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.Biochemistry;
using TopDown.FragmentMap;
using TopDown.IO;
using TopDown.IO.Fasta;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Search.Apc;
using TopDown.Tools;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.ProForma;
using TopDownProteomics.ProForma.Validation;

namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Declares no fields, so all working state lives in the locals of each call and in the files
    /// it reads or writes.
    /// </summary>
    public static class AnnotatorUtility
    {
        /// <summary>
        /// Returns an empty list, not an exception, for a null or empty path and for any extension
        /// not listed. Extensions are matched case-insensitively, so "DATA.PSDB" takes the .psdb
        /// reader. Of the readers, only the UniProt one uses ptmProvider and
        /// includeNTermMethionine; the others accept them and ignore them.
        /// </summary>
        public static async Task<ICollection<IsoformViewModel>> GenerateIsoformViewModelsInputFile(
           string inputFile,
           ICoreInformationProvider infoProvider,
           IUniprotModificationMapper ptmProvider,
           bool includeNTermMethionine,
           double maxIncludeMass = 100000,
           double massExpansionMass = 100000)
        {
            if (string.IsNullOrEmpty(inputFile))
            {
                return new List<IsoformViewModel>();
            }
            // UniProt XML and plain FASTA both go to the same parser, which handles either format.
            if (inputFile.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) | inputFile.EndsWith(".fasta", StringComparison.OrdinalIgnoreCase))
            {
                return await GenerateUniProtIsoformViewModels(inputFile, infoProvider, ptmProvider, includeNTermMethionine, maxIncludeMass, massExpansionMass);
            }
            if (inputFile.EndsWith(".psdb", StringComparison.OrdinalIgnoreCase) == true)
            {
                return await GeneratePsdbIsoformViewModels(inputFile, infoProvider, ptmProvider, includeNTermMethionine, maxIncludeMass, massExpansionMass);
            }
            if (inputFile.EndsWith(".fastp", StringComparison.OrdinalIgnoreCase) == true)
            {
                return await GenerateFastpIsoformViewModels(inputFile, infoProvider, ptmProvider, includeNTermMethionine, maxIncludeMass, massExpansionMass);
            }
            if (inputFile.EndsWith(".mzid", StringComparison.OrdinalIgnoreCase) == true)
            {
                return await GenerateMzidIsoformViewModels(inputFile, infoProvider, ptmProvider, includeNTermMethionine, maxIncludeMass, massExpansionMass);
            }
            return new List<IsoformViewModel>();

        }

        /// <summary>
        /// Reads entries with ProteinDatabaseParser and creates one view model for each isoform of
        /// each entry that has an accession number. The list is filled inside Task.Run and returned
        /// only after the await, so the caller never sees it half-built.
        /// </summary>
        private static async Task<ICollection<IsoformViewModel>> GenerateUniProtIsoformViewModels(
           string inputFile,
           ICoreInformationProvider infoProvider,
           IUniprotModificationMapper ptmProvider,
           bool includeNTermMethionine,
           double maxIncludeMass = 100000,
           double maxExpansionMass = 100000)
        {
            var isoformViewModels = new List<IsoformViewModel>();
            await Task.Run(() =>
            {
                var parser = new ProteinDatabaseParser();
                foreach (var proteinEntryInfo in parser.Parse(inputFile, infoProvider, ptmProvider, includeNTermMethionine))
                {
                    // Entries with a null or empty accession number are skipped along with all
                    // their isoforms.
                    if (!string.IsNullOrEmpty(proteinEntryInfo.ProteinEntry.AccessionNumber))
                    {
                        foreach (ProteinIsoform isoform in proteinEntryInfo.ProteinEntry.Isoforms)
                        {
                            // Maps each residue letter through infoProvider.GetResidue and sums
                            // the bare residues into a monoisotopic proteoform mass. Unlike the
                            // .psdb and mzIdentML readers, this one does not first filter out
                            // sequences containing B, X or Z.
                            var mass = isoform.Sequence.Select(a => infoProvider.GetResidue(a)).ToArray().GetProteoformMassFromAminoAcids(infoProvider).GetMass(MassType.Monoisotopic);

                            // The test is strictly greater, so an isoform whose mass equals
                            // maxIncludeMass is kept.
                            if (mass > maxIncludeMass)
                            {
                                continue;
                            }

                            // The mass and the expansion limit go to the factory;
                            // GetProteoformCount is then run on the new view model before it is
                            // added to the result.
                            var isoformViewModel = IsoformViewModel.Create(isoform, mass, maxExpansionMass);
                            isoformViewModel.GetProteoformCount(isoform);
                            isoformViewModels.Add(isoformViewModel);
                        }
                    }
                }
            });
            return isoformViewModels;
        }

        /// <summary>
        /// Reads a .psdb SQLite file in three levels: Entry rows, the Isoform rows of each entry,
        /// and, where flagged, the curated Proteoform rows of each isoform. Each isoform that
        /// passes the residue and mass filters gets a view model, and its ProteinEntry collects
        /// only those kept isoforms.
        /// </summary>
        private static async Task<ICollection<IsoformViewModel>> GeneratePsdbIsoformViewModels(
           string inputFile,
           ICoreInformationProvider infoProvider,
           IUniprotModificationMapper ptmProvider,
           bool includeNTermMethionine,
           double maxIncludeMass = 100000,
           double maxExpansionMass = 100000){
            var isoformViewModels = new List<IsoformViewModel>();
            await Task.Run(() =>
            {
                // The column aliases repeat the property names of EntryInfo, because sqlite-net
                // fills query results by matching column names to properties.
                var sql = $@"select Id as Id,AccessionNumber as AccessionNumber,GeneName as GeneName,Description as Description,TaxonId as TaxonId  from Entry;";

                using (var db = GetConnection(inputFile)){
                    var entryInfos = db.Query<EntryInfo>(sql);

                    foreach (var entryInfo in entryInfos){
                        // Starts with an empty isoform list, which is filled below only with
                        // isoforms that survive the filters, so a dropped isoform never appears on
                        // the entry.
                        var entry = new ProteinEntry(entryInfo.AccessionNumber,entryInfo.GeneName,entryInfo.Description,entryInfo.TaxonId){
                            Isoforms = new List<IProteinIsoform>()
                        };

                        var sql1 = @"select Isoform.Id as Id, Isoform.AccessionNumber as AccessionNumber, 
                                    Isoform.Description as Description, Isoform.Sequence as Sequence, Isoform.HasCuratedProteoforms as HasCuratedProteoforms from 
                                    Isoform where EntryId = ?;";
                        // The "?" placeholder is bound to entryInfo.Id, which restricts the rows
                        // to this entry's isoforms.
                        var isoformInfos = db.Query<IsoformInfo>(sql1, entryInfo.Id);
                        foreach (var isoformInfo in isoformInfos){
                            // Sequences that contain any of the ambiguous letters B, X or Z are
                            // skipped completely: no mass, no features and no view model.
                            if(!isoformInfo.Sequence.Contains("B") && !isoformInfo.Sequence.Contains("X") && !isoformInfo.Sequence.Contains("Z")){
                                var mass = isoformInfo.Sequence.Select(a => infoProvider.GetResidue(a)).ToArray().GetProteoformMassFromAminoAcids(infoProvider).GetMass(MassType.Monoisotopic);

                                if (mass > maxIncludeMass){
                                    continue;
                                }

                                var features = new List<IProteinFeature>();
                                // Stored features are loaded only for isoforms lighter than
                                // maxExpansionMass. An isoform whose mass lies between
                                // maxExpansionMass and maxIncludeMass is still listed, but with an
                                // empty feature list; a mass exactly equal to maxExpansionMass
                                // also gets none.
                                if(mass < maxExpansionMass){
                                    // Filters the feature table on IsoformId through sqlite-net's
                                    // LINQ support and copies the matching rows into a new list.
                                    features = new List<IProteinFeature>(db.Table<ProteinIsoformFeatureDto>().Where(x => x.IsoformId == isoformInfo.Id));
                                }
                                var proteinIsoform = new ProteinIsoform(isoformInfo.AccessionNumber, entry, isoformInfo.Description, isoformInfo.Sequence){
                                    Features = features ?? new List<IProteinFeature>()
                                };

                                entry.Isoforms.Add(proteinIsoform);

                                var proteoformViewModels = new List<ProteoformViewModel>();
                                // Curated proteoforms are queried only when the isoform row
                                // carries the HasCuratedProteoforms flag.
                                if(isoformInfo.HasCuratedProteoforms){
                                    var sql2 = @"select IsoformId as IsoformId, 
                                        Sequence as Sequence, MonoisotopicMass as MonoisotopicMass, AverageMass as AverageMass
                                        from Proteoform where IsoformId = ?";
                                    foreach (var proteoformInfo in db.Query<ProteoformInfo>(sql2, isoformInfo.Id)){
                                        // Only the stored ProForma sequence is used. The mass
                                        // columns are selected but not passed on, because
                                        // GenerateProteoformViewModel recomputes the masses from
                                        // the residues.
                                        proteoformViewModels.Add(GenerateProteoformViewModel(proteoformInfo.Sequence));
                                    }
                                }

                                var isoformViewModel = IsoformViewModel.Create(proteinIsoform, mass, maxExpansionMass);

                                // The view model's proteoform collection is replaced only when at
                                // least one curated proteoform was read, and
                                // ExpandedProteoformCount is set to that number.
                                if(proteoformViewModels.Count > 0){
                                    isoformViewModel.ProteoformViewModels = new ObservableCollection<ProteoformViewModel>();
                                    isoformViewModel.ProteoformViewModels.AddRange(proteoformViewModels);
                                    isoformViewModel.ExpandedProteoformCount = isoformViewModel.ProteoformViewModels.Count;
                                }
                                // GetProteoformCount runs after the curated proteoforms are
                                // attached, which is the opposite order from the .fastp reader.
                                isoformViewModel.GetProteoformCount(proteinIsoform);
                                isoformViewModels.Add(isoformViewModel);
                            }
                        }
                    }
                    // Closes the connection explicitly; the enclosing using disposes it again when
                    // the block ends.
                    db.Close();
                }
            });
            return isoformViewModels;
        }

        /// <summary>
        /// Opens the database read-only, so reading never changes the file. The third argument is
        /// sqlite-net's storeDateTimeAsTicks flag.
        /// </summary>
        private static SQLiteConnection GetConnection(string databaseFile){
            return new SQLiteConnection(databaseFile,SQLiteOpenFlags.ReadOnly,true);
        }

        /// <summary>
        /// Reads a ProForma FASTA file in which several records may share an accession number. The
        /// first record for an accession supplies the reference sequence and the description. Every
        /// record for that accession, the first one included, becomes a proteoform that is placed
        /// on the reference sequence, and its modifications, substitutions and trimmed range are
        /// turned into features of the reference isoform.
        /// </summary>
        private static async Task<ICollection<IsoformViewModel>> GenerateFastpIsoformViewModels(
           string inputFile,
           ICoreInformationProvider infoProvider,
           IUniprotModificationMapper ptmProvider,
           bool includeNTermMethionine,
           double maxIncludeMass = 100000,
           double maxExpansionMass = 100000)
        {
            var isoformViewModels = new List<IsoformViewModel>();
            await Task.Run(() =>
            {
                // Uses FastaParser for the .fastp format; each record's Sequence is a ProForma
                // string, which GenerateProteoformViewModel parses.
                var fastpParser = new FastaParser();

                // isoformViewModelDictionary holds the parsed proteoforms for each accession,
                // sequenceComplete holds the bare reference sequence for each accession, and
                // proteinEntryInfoDict holds the entry created from the first record for each
                // accession.
                var isoformViewModelDictionary = new Dictionary<string, List<ProteoformViewModel>>();
                var sequenceComplete = new Dictionary<string, string>();
                var proteinEntryInfoDict = new Dictionary<string, ProteinEntry>();

                foreach (var entry in fastpParser.Parse(inputFile))
                {


                    // Records with no accession number are left out of all three dictionaries.
                    if (!string.IsNullOrEmpty(entry.AccessionNumber))
                    {
                        if (!proteinEntryInfoDict.ContainsKey(entry.AccessionNumber))
                        {
                            // The gene name is empty and the taxon is null, because a .fastp
                            // record supplies only an accession number, a description and a
                            // sequence.
                            var proteinEntryInfo = new ProteinEntry(entry.AccessionNumber, "", entry.Description, null);
                            GenerateProteoformViewModel(entry.Sequence);
                            proteinEntryInfoDict.Add(entry.AccessionNumber, proteinEntryInfo);
                        }

                        if (!sequenceComplete.ContainsKey(entry.AccessionNumber))
                        {
                            // The reference is the first record's sequence after ProForma parsing,
                            // which strips the modification tags and whitespace and upper-cases
                            // it. For example, "ACDE[+10]FGH" becomes "ACDEFGH".
                            var sequenceViewModel = GenerateProteoformViewModel(entry.Sequence);
                            sequenceComplete.Add(entry.AccessionNumber, sequenceViewModel.Sequence);
                        }

                        if (!isoformViewModelDictionary.ContainsKey(entry.AccessionNumber))
                        {
                            isoformViewModelDictionary.Add(entry.AccessionNumber, new List<ProteoformViewModel>());
                        }

                        // Every record, including the first, is added as a proteoform, so each
                        // accession present in the dictionaries has at least one.
                        var proteoformViewModel = GenerateProteoformViewModel(entry.Sequence);
                        isoformViewModelDictionary[entry.AccessionNumber].Add(proteoformViewModel);
                    }
                }

                // Works per accession: features are collected from all of its proteoforms before
                // the mass check and the creation of the view model.
                foreach (var curated in sequenceComplete)
                {
                    // encodedModPositions records which modification has already been placed at
                    // which reference position. If several proteoforms carry the same modification
                    // at the same absolute position, only one feature is added.
                    var proteinFeatures = new HashSet<IProteinFeature>();
                    var encodedModPositions = new HashSet<string>();

                    if (isoformViewModelDictionary.ContainsKey(curated.Key))
                    {
                        foreach (var proteoformViewModel in isoformViewModelDictionary[curated.Key])
                        {
                            // Exact-substring case: the proteoform is a contiguous piece of the
                            // reference, so its offset is simply where that piece is found. If the
                            // piece occurs more than once, IndexOf takes the first occurrence.
                            if (curated.Value.Contains(proteoformViewModel.Sequence))
                            {
                                // For example, reference "ACDEFGH" and proteoform "DEFG" give
                                // startIndex 2, so a modification at proteoform index 1 (E) lands
                                // at reference position 3.
                                var startIndex = curated.Value.IndexOf(proteoformViewModel.Sequence);
                                if (proteoformViewModel.Modifications != null)
                                {
                                    foreach (var indexMod in proteoformViewModel.Modifications)
                                    {
                                        // A modification that does not resolve through
                                        // TryGetModification adds no feature.
                                        if (indexMod.TryGetModification(out var residueMod))
                                        {

                                            if (residueMod is CustomMassModification customMassModification)
                                            {
                                                // A custom mass modification is keyed by its set,
                                                // its monoisotopic delta and its absolute position,
                                                // so two equal deltas at the same residue count as
                                                // one.
                                                var encodedModPosition = $"{indexMod.ModificationSetId}:{customMassModification.GetDeltaMass(MassType.Monoisotopic)}@{startIndex + indexMod.Index}";

                                                if (!encodedModPositions.Contains(encodedModPosition))
                                                {
                                                    encodedModPositions.Add(encodedModPosition);
                                                    // The feature covers one residue (start equals end).
                                                    // Its mass text is formatted with the invariant
                                                    // culture, so the decimal point does not depend on
                                                    // the machine's locale.
                                                    proteinFeatures.Add(ProteinFeature.CreateCustomModificationMass(startIndex + indexMod.Index, startIndex + indexMod.Index,
                                                            residueMod.GetDeltaMass(MassType.Monoisotopic).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                                            null, false, customMassModification.Name));
                                                }
                                            }
                                            else if (residueMod is CustomFormulaModification customFormulaModification)
                                            {
                                                // A custom formula modification is keyed by its
                                                // formula string rather than by a numeric id.
                                                var encodedModPosition = $"{indexMod.ModificationSetId}:{customFormulaModification.CustomFormula.GetChemicalFormulaString()}@{startIndex + indexMod.Index}";
                                                if (!encodedModPositions.Contains(encodedModPosition))
                                                {
                                                    encodedModPositions.Add(encodedModPosition);
                                                    proteinFeatures.Add(ProteinFeature.CreateCustomModificationChemicalFormula(startIndex + indexMod.Index, startIndex + indexMod.Index, residueMod.GetChemicalFormula().ToString(), infoProvider,
                                                        null, false, customFormulaModification.Name));
                                                }
                                            }
                                            else
                                            {
                                                // Any other modification is keyed by its set id and
                                                // numeric modification id.
                                                var encodedModPosition = $"{indexMod.ModificationSetId}:{indexMod.ModificationId}@{startIndex + indexMod.Index}";

                                                if (!encodedModPositions.Contains(encodedModPosition))
                                                {
                                                    encodedModPositions.Add(encodedModPosition);

                                                    // CreatePtm gets the absolute reference position
                                                    // together with the original indexed identifier.
                                                    proteinFeatures.Add(ProteinFeature.CreatePtm(startIndex + indexMod.Index, indexMod));
                                                }
                                            }
                                        }
                                    }
                                }

                                // A proteoform that is a strict substring of the reference is
                                // marked as a Processed range over the residues it covers. In the
                                // "DEFG" example that is positions 2 to 5.
                                if (curated.Value != proteoformViewModel.Sequence)
                                {
                                    proteinFeatures.Add(ProteinFeature.CreateRangeProteinFeature(startIndex, startIndex + proteoformViewModel.Sequence.Length - 1, ProteinFeatureType.Processed, null, null, null));
                                }
                            }
                            else
                            {
                                // Not-a-substring case: the longest run of residues shared with
                                // the reference serves as the anchor for alignment.
                                var longest_substring = GetLongestCommonSubstring(curated.Value.ToArray(), proteoformViewModel.Sequence.ToArray());

                                var startIndex = curated.Value.IndexOf(longest_substring);
                                var startIndexProt = proteoformViewModel.Sequence.IndexOf(longest_substring);
                                // startOffset is the reference position of the proteoform's first
                                // residue. For example, reference "ACDEFGH" and proteoform "CDQFG"
                                // share "CD" at reference index 1 and proteoform index 0, which
                                // gives offset 1.
                                var startOffset = startIndex - startIndexProt;

                                // A proteoform that then reaches before the start or past the end
                                // of the curated sequence has no place on it, so none of its
                                // features are taken over.
                                if (startOffset < 0 || startOffset + proteoformViewModel.Sequence.Length > curated.Value.Length)
                                {
                                    // The rejected proteoform still keeps its place in the view
                                    // model's proteoform list below; only its features are left
                                    // out.
                                    continue;
                                }

                                if (proteoformViewModel.Modifications != null)
                                {
                                    foreach (var modificationIdentifier in proteoformViewModel.Modifications)
                                    {
                                        // Unlike the exact-match branch, these modifications are
                                        // not deduplicated through encodedModPositions and are not
                                        // split by custom type; each one goes to CreatePtm at its
                                        // shifted index.
                                        proteinFeatures.Add(ProteinFeature.CreatePtm(startOffset + modificationIdentifier.Index, modificationIdentifier));
                                    }
                                }

                                //this accounts for SNPs
                                for (int i = 0; i < proteoformViewModel.Sequence.Length; i++)
                                {
                                    // This compares residue by residue after alignment and records
                                    // each mismatch as a single-residue variant at the curated
                                    // position; the shifted proteoform fits inside the curated
                                    // sequence, as checked above.
                                    if(proteoformViewModel.Sequence[i] != curated.Value[startOffset+i]){
                                        // In the "CDQFG" example only index 2 differs (Q against
                                        // E), which adds one substitution at reference position 3
                                        // with residue "Q".
                                        proteinFeatures.Add(ProteinFeature.CreateSnp(startOffset + i, proteoformViewModel.Sequence[i].ToString()));
                                    }
                                }

                                if (curated.Value != proteoformViewModel.Sequence)
                                {
                                    // The Processed range uses the aligned offset. In the "CDQFG"
                                    // example it spans reference positions 1 to 5.
                                    proteinFeatures.Add(ProteinFeature.CreateRangeProteinFeature(startOffset, startOffset + proteoformViewModel.Sequence.Length - 1, ProteinFeatureType.Processed, null, null, null));
                                }
                            }
                        }


                        // The mass is that of the bare reference sequence. Its features are
                        // already computed, but an isoform over maxIncludeMass is still dropped
                        // here.
                        var mass = curated.Value.Select(a => infoProvider.GetResidue(a)).ToArray().GetProteoformMassFromAminoAcids(infoProvider).GetMass(MassType.Monoisotopic);

                        if (mass > maxIncludeMass)
                        {
                            continue;
                        }

                        // The isoform takes the accession as its own accession number and reuses
                        // the first record's entry and description.
                        var proteinEntryInfo = proteinEntryInfoDict[curated.Key];
                        var proteinIsoform = new ProteinIsoform(curated.Key, proteinEntryInfo, proteinEntryInfo.Description, curated.Value) {Features = proteinFeatures};

                        // An accession with a hyphen, such as "ABC-2", is marked non-canonical;
                        // one without a hyphen, such as "ABC", is marked canonical.
                        if(curated.Key.Contains("-")){
                            proteinIsoform.IsCanonical = false;
                        }else{
                            proteinIsoform.IsCanonical = true;
                        }
                        var isoformViewModel = IsoformViewModel.Create(proteinIsoform, mass, maxExpansionMass);
                        // GetProteoformCount runs here before ProteoformViewModels is replaced
                        // below.
                        isoformViewModel.GetProteoformCount(proteinIsoform);

                        // Every accession left at this point has at least one parsed proteoform,
                        // so the view model always receives all records for its accession, the
                        // reference record included.
                        if (isoformViewModelDictionary.ContainsKey(curated.Key))
                            if (isoformViewModelDictionary[curated.Key].Count > 0)
                            {
                                isoformViewModel.ProteoformViewModels = new ObservableCollection<ProteoformViewModel>();
                                isoformViewModel.ProteoformViewModels.AddRange(isoformViewModelDictionary[curated.Key]);

                                isoformViewModel.ExpandedProteoformCount = isoformViewModel.ProteoformViewModels.Count;
                            }

                        isoformViewModels.Add(isoformViewModel);
                    }
                }
            });
            return isoformViewModels;
        }

        /// <summary>
        /// Parses one ProForma string into a ProteoformViewModel. The view model carries the bare
        /// sequence, the residue-only masses, the indexed modifications from the tags, any
        /// two-member PSI-MOD cross-link as a pair of modifications, and the last N- and C-terminal
        /// modifications given.
        /// </summary>
        private static ProteoformViewModel GenerateProteoformViewModel(string sequence)
        {
            // A fresh provider built from embedded data is created on every call and is used for
            // everything below, not the provider the caller holds.
            ICoreInformationProvider infoProvider = InMemoryCoreInformationProvider.CreateFromEmbedded();
            var parser = new ProFormaParser();
            var proFormaTerm = parser.ParseString(sequence.AsSpan());

            var indexedModifications = new List<IIndexedModificationIdentifier>();

            if (proFormaTerm.Tags != null)
            {
                foreach (var tag in proFormaTerm.Tags)
                {
                    // Each tag can resolve to several indexed modifications, and all of them are
                    // kept.
                    indexedModifications.AddRange(tag.GetIndexedModifications(infoProvider));
                }
            }

            var globalModString = new HashSet<string>();

            if (proFormaTerm.TagGroups != null)
            {
                foreach (var tagGroup in proFormaTerm.TagGroups)
                {
                    // Only tag groups whose name contains "XL" and whose evidence is PSI-MOD are
                    // handled. The number after the colon in the group value is read as the
                    // PSI-MOD id; for example, "MOD:00034" gives 34.
                    if (tagGroup.Name.Contains("XL"))
                        if (tagGroup.EvidenceType == ProFormaEvidenceType.PsiMod)
                        {
                            // The same modification is added at both member positions. Groups with
                            // any number of members other than two are ignored.
                            if (tagGroup.Members.Count == 2)
                            {
                                var i1 = new IndexedModification(infoProvider.GetModification(new ModificationIdentifier("PSI-MOD", Convert.ToInt32(tagGroup.Value.Split(':')[1]))),
                                tagGroup.Members[0].ZeroBasedStartIndex);
                                var i2 = new IndexedModification(infoProvider.GetModification(new ModificationIdentifier("PSI-MOD", Convert.ToInt32(tagGroup.Value.Split(':')[1]))),
                                tagGroup.Members[1].ZeroBasedStartIndex);

                                indexedModifications.Add(i1);
                                indexedModifications.Add(i2);

                                // Records the link with one-based positions. For example, members
                                // at zero-based indices 4 and 10 give "D:5-11"; several links are
                                // later joined with commas.
                                globalModString.Add($"D:{tagGroup.Members[0].ZeroBasedStartIndex + 1}-{tagGroup.Members[1].ZeroBasedStartIndex + 1}");
                            }
                        }
                }
            }

            IModificationIdentifier nTermMod = null;
            if (proFormaTerm.NTerminalDescriptors != null)
            {
                foreach (var descriptor in proFormaTerm.NTerminalDescriptors)
                {
                    // If there are several N-terminal descriptors, each overwrites the previous
                    // one, so only the last is kept; the same holds for the C-terminal loop below.
                    nTermMod = descriptor.GetModification(infoProvider, null);
                }
            }

            IModificationIdentifier cTermMod = null;
            if (proFormaTerm.CTerminalDescriptors != null)
            {
                foreach (var descriptor in proFormaTerm.CTerminalDescriptors)
                {
                    cTermMod = descriptor.GetModification(infoProvider, null);
                }
            }

            // Removes all whitespace and upper-cases the sequence, so that each character looked
            // up through GetResidue is a residue letter.
            var proformaPatternSequence = Regex.Replace(proFormaTerm.Sequence.ToUpper(), @"\s", string.Empty);
            // Both masses are computed from the bare residues alone; the parsed modifications do
            // not change them.
            var monoString = proformaPatternSequence.Select(a => infoProvider.GetResidue(a)).ToArray().GetProteoformMassFromAminoAcids(infoProvider).GetMass(MassType.Monoisotopic);
            var averageMono = proformaPatternSequence.Select(a => infoProvider.GetResidue(a)).ToArray().GetProteoformMassFromAminoAcids(infoProvider).GetMass(MassType.Average);

            // The chemical proteoform is built from the bare sequence, not from the ProForma
            // string.
            var pfm = new ProformaChemicalProteoform(proformaPatternSequence, monoString, averageMono, false);

            // The monoisotopic mass is passed in both mass positions. The global-modification text
            // is empty when no cross-links were found.
            return new ProteoformViewModel(pfm, proformaPatternSequence,
                                                     monoString, monoString,
                                                     indexedModifications, new List<IProteinFeature>(),
                                                     infoProvider, string.Join(",", globalModString), nTermMod, cTermMod);
        }

        /// <summary>
        /// Classic dynamic programming: dp[i, j] is the length of the common run that ends at
        /// str1[i] and str2[j], which is one more than the diagonal cell when the characters match
        /// and 0 otherwise. Only a strictly longer run replaces the best one, so among runs of
        /// equal length the one that ends first in str1 wins. It uses memory proportional to the
        /// product of the two lengths.
        /// </summary>
        private static string GetLongestCommonSubstring(char[] str1, char[] str2)
        {
            var dp = new int[str1.Length, str2.Length];

            // max starts at -1 and row at -1. If the inputs share no character, or either is
            // empty, the copy loop below runs from 1 to -1, never executes, and the method returns
            // an empty string.
            var max = -1;
            var ret = string.Empty;
            var row = -1;

            for (var i = 0; i < str1.Length; i++)
            {
                for (var j = 0; j < str2.Length; j++)
                {
                    if (str1[i] == str2[j])
                    {
                        if (i == 0 || j == 0)
                        {
                            dp[i, j] = 1;
                        }
                        else
                        {
                            dp[i, j] = dp[i - 1, j - 1] + 1;
                        }

                        if (dp[i, j] > max)
                        {
                            max = dp[i, j];
                            // row is the index in str1 of the last character of the best run so
                            // far.
                            row = i;
                        }

                    }
                    else
                    {
                        dp[i, j] = 0;
                    }
                }
            }
            // Copies the max characters that end at row. For example, "ACDEF" and "XCDEY" give max
            // 2 and row 2, which copies indices 1 to 2, "CD".
            for (var k = row - max + 1; k <= row; ++k)
                ret = ret + str1[k];
            // Writes the length and the substring to standard output on every call.
            Console.WriteLine($"Longest Common SubString Length = {max}, Longest Common  Substring = {ret}");
            return ret;
        }

        /// <summary>
        /// Reads an mzIdentML file. Database sequences become isoforms, and the modifications of
        /// the proteoforms matched to them become PSI-MOD PTM features. Unimod accessions are first
        /// converted to PSI-MOD through a per-residue table built from the provider's modification
        /// lists.
        /// </summary>
        private static async Task<ICollection<IsoformViewModel>> GenerateMzidIsoformViewModels(
            string inputFile,
            ICoreInformationProvider infoProvider,
            IUniprotModificationMapper ptmProvider,
            bool includeNTermMethionine,
            double maxIncludeMass = 100000,
            double maxExpansionMass = 100000)
        {
            var isoformViewModels = new List<IsoformViewModel>();
            await Task.Run(() =>
            {
                // mods holds the PSI-MOD modifications allowed on each residue and mods1 the
                // Unimod ones. Both are keyed by letter index, with 0 for 'A' up to 25 for 'Z'.
                var mods = new Dictionary<int, List<IModification>>();

                var mods1 = new Dictionary<int, List<IModification>>();

                //psiLookup
                for (int i = 0; i < 26; i++)
                {
                    // Indices 1, 9, 23 and 25 are the letters B, J, X and Z. They get no key in
                    // either dictionary, so later lookups at those indices find nothing.
                    if (i == 1 || i == 9 || i == 23 || i == 25) continue;
                    // Index 0 becomes 'A', because 65 is the character code of 'A'.
                    var aminoAcid = (char)(i + 65);

                    // Only modifications that list allowed residues are considered, because the
                    // filters below read AllowedResidueSymbols.
                    var modifications = infoProvider.GetModifications().Where(x => x.AllowedResidueSymbols != null);
                    var psiModificationsForAA = modifications
                        .Where(x => ((IModification)x).AllowedResidueSymbols.Contains(aminoAcid))
                        .Where(x => ((IModificationIdentifier)x).ModificationSetId == "PSI-MOD").ToList();

                    mods.Add(i, psiModificationsForAA);


                    var unimodForAA = modifications
                        .Where(x => ((IModification)x).AllowedResidueSymbols.Contains(aminoAcid))
                        .Where(x => ((IModificationIdentifier)x).ModificationSetId == "Unimod").ToList();
                    mods1.Add(i, unimodForAA);
                }

                // psiLookup maps a residue index to a table from Unimod id to PSI-MOD id. A
                // residue with no name match gets no key at all.
                var psiLookup = new Dictionary<int, Dictionary<int, int>>();

                for (int i = 0; i < 26; i++)
                {
                    if (i == 1 || i == 9 || i == 23 || i == 25) continue;
                    // The loop variable psimod comes from mods1, the Unimod list, and unimod comes
                    // from mods, the PSI-MOD list.
                    foreach(var psimod in mods1[i])
                    {
                        foreach(var unimod in mods[i])
                        {
                            // Two entries are paired when their ModificationType names are equal.
                            // The break keeps only the first PSI-MOD match for each Unimod
                            // modification.
                            if(psimod.ModificationType.Name == unimod.ModificationType.Name)
                            {
                                if (psiLookup.ContainsKey(i))
                                {
                                    // The guard checks the Unimod id that Add inserts as the key.
                                    if(!psiLookup[i].ContainsKey(psimod.ModificationId))
                                    psiLookup[i].Add(psimod.ModificationId, unimod.ModificationId);
                                }
                                else
                                {
                                    var x = new Dictionary<int, int>();
                                    x.Add(psimod.ModificationId, unimod.ModificationId);
                                    psiLookup.Add(i, x);
                                }
                                break;
                            }
                        }
                    }

                }


                //Parse mzIdentML
                var databaseSequences = new List<MzIdentMLDatabaseSequence>();
                var proteoforms = new List<MzIdentMLProteoform>();
                var proteoformEvidences = new List<MzIdentMLProteoformEvidence>();

                var isoformMap = new Dictionary<string, List<IProteinFeature>>();
                var proteoformMap = new Dictionary<string, MzIdentMLProteoform>();
                var databaseSequenceMap = new Dictionary<string, MzIdentMLDatabaseSequence>();

                // The whole file is read into lists and the stream is closed before any mapping is
                // done.
                using (var stream = File.OpenRead(Path.GetFullPath(inputFile)))
                {
                    using (var mzIdentMLReader = new MzIdentMLReader(stream))
                    {
                        databaseSequences = mzIdentMLReader.GetDatabaseSequenceCollection().ToList();
                        proteoforms = mzIdentMLReader.GetProteoforms().ToList();
                        proteoformEvidences = mzIdentMLReader.GetProteoformEvidences().ToList();
                    }
                }

                foreach (var databaseSequence in databaseSequences)
                {
                    // If database sequence ids repeat, the first one is kept; the same holds for
                    // proteoform ids below.
                    if (!databaseSequenceMap.ContainsKey(databaseSequence.Id)){
                        databaseSequenceMap.Add(databaseSequence.Id, databaseSequence);
                    }
                }

                foreach (var proteoform in proteoforms)
                {
                    if(!proteoformMap.ContainsKey(proteoform.Id)){
                        proteoformMap.Add(proteoform.Id, proteoform);
                    }
                }

                foreach (var proteoformEvidence in proteoformEvidences)
                {
                    // Every database sequence named by an evidence gets an isoform, even one whose
                    // proteoform is missing or carries no modifications; it simply has no
                    // features.
                    if (!isoformMap.ContainsKey(proteoformEvidence.DatabaseSequenceId))
                    {
                        isoformMap.Add(proteoformEvidence.DatabaseSequenceId, new List<IProteinFeature>());
                    }

                    // Evidence that names an unknown proteoform id adds no features. Evidence that
                    // names an unknown database sequence id makes the dictionary indexers below
                    // throw KeyNotFoundException.
                    if (proteoformMap.ContainsKey(proteoformEvidence.ProteoformId))
                    {
                        foreach (var proteoformModification in proteoformMap[proteoformEvidence.ProteoformId].Modifications)
                        {
                            // A terminal modification has location 0 (N-terminus) or the
                            // proteoform length + 1 (C-terminus); it is placed on that terminal
                            // residue.
                            var location = Math.Clamp(proteoformModification.IsoformSequenceIndex, 1, proteoformMap[proteoformEvidence.ProteoformId].Sequence.Length);
                            foreach (var cvParam in proteoformModification.CvParams)
                            {
                                var cvParamSplit = cvParam.Accession.Split(':');

                                // The location is converted from one-based to zero-based and shifted
                                // by the evidence start, which is also one-based. For example,
                                // modification location 5 with start 20 reads sequence position 23.
                                // The residue character minus 65 gives the lookup index.
                                var asciiIndex = databaseSequenceMap[proteoformEvidence.DatabaseSequenceId].Sequence[location - 1 + proteoformEvidence.Start - 1] - 65;

                                // cvParam accessions are expected in the form "prefix:number".
                                // A PSI-MOD accession ("MOD:") names the PSI-MOD id itself; any
                                // other number is read as a Unimod id and mapped through
                                // psiLookup. Modifications with no PSI-MOD id for that residue
                                // are dropped without notice.
                                if (cvParamSplit[0] == "MOD" ? mods.ContainsKey(asciiIndex) && mods[asciiIndex].Any(x => x.ModificationId == Convert.ToInt32(cvParamSplit[1]))
                                    : psiLookup.ContainsKey(asciiIndex) && psiLookup[asciiIndex].ContainsKey(Convert.ToInt32(cvParamSplit[1])))
                                {
                                    // A "MOD:" accession uses its number directly as the PSI-MOD
                                    // id. Any other accession is sent through psiLookup for the
                                    // residue at that position.
                                    var psiLookupId = cvParamSplit[0] == "MOD" ? Convert.ToInt32(cvParamSplit[1]) : psiLookup[asciiIndex][Convert.ToInt32(cvParamSplit[1])];

                                    // The feature index is the same zero-based sequence position
                                    // used for asciiIndex; with location 5 and start 20 it is 23.
                                    isoformMap[proteoformEvidence.DatabaseSequenceId].Add(ProteinFeature.CreatePtm(location - 1 + proteoformEvidence.Start - 1, new ModificationIdentifier("PSI-MOD", psiLookupId)));
                                }
                                
                            }
                        }
                    }
                }

                var proteinIsoforms = new List<MzIdentMLIsoform>();
                foreach (var isoform in isoformMap)
                {
                    // Each mapped database sequence becomes one isoform that carries the features
                    // gathered for it.
                    var proteinIsoformViewModel = new MzIdentMLIsoform()
                    {
                        AccessionNumber = databaseSequenceMap[isoform.Key].Accession,
                        Description = databaseSequenceMap[isoform.Key].ProteinDescription,
                        Sequence = databaseSequenceMap[isoform.Key].Sequence,
                        Features = isoform.Value
                    };


                    proteinIsoforms.Add(proteinIsoformViewModel);
                }

                var accessionDisctinct = new HashSet<string>();
                var proteinEntries = new List<IProteinEntry>();

                var entryMap = new Dictionary<string, ProteinEntry>();

                foreach (var isoform in proteinIsoforms)
                {
                    // The accession is also used as the entry key and gene name. Several database
                    // sequences that share an accession therefore become isoforms of one entry.
                    var geneName = isoform.AccessionNumber;
                    accessionDisctinct.Add(isoform.AccessionNumber);

                    if (entryMap.ContainsKey(geneName))
                    {
                        var proteinIsoform = new ProteinIsoform(
                            isoform.AccessionNumber,
                            entryMap[geneName],
                            isoform.Description,
                            isoform.Sequence)
                        { Features = isoform.Features };

                        entryMap[geneName].Isoforms.Add(proteinIsoform);

                        continue;
                    }


                    // The new entry uses the accession for its accession number, gene name and
                    // description, and -1 as its taxon id.
                    var entry = new ProteinEntry(geneName, geneName, geneName, -1)
                    {
                        Isoforms = new List<IProteinIsoform>()
                    };

                    var entryProteinIsoform = new ProteinIsoform(
                            isoform.AccessionNumber,
                            entry,
                            isoform.Description,
                            isoform.Sequence)
                    { Features = isoform.Features };

                    entry.Isoforms.Add(entryProteinIsoform);

                    entryMap.Add(geneName, entry);
                }

                foreach (var proteinEntry in entryMap)
                {
                    proteinEntries.Add(proteinEntry.Value);
                }

                var sequenceSet = new HashSet<string>();

                foreach (var entry in proteinEntries)
                {
                    foreach (var isoform in entry.Isoforms)
                    {
                        // Isoforms whose sequences contain B, X or Z are skipped, as in the .psdb
                        // reader.
                        if (isoform.Sequence.Contains("B") || isoform.Sequence.Contains("X") || isoform.Sequence.Contains("Z")) continue;
                        var mass = isoform.Sequence.ToCharArray().Select(a => infoProvider.GetResidue(a)).ToArray().GetProteoformMassFromAminoAcids(infoProvider).GetMass(MassType.Monoisotopic);
                        if (mass > maxIncludeMass) continue;
                        // sequenceSet spans all entries, so only the first isoform with a given
                        // sequence produces a view model and later identical sequences are
                        // dropped.
                        if (sequenceSet.Contains(isoform.Sequence)) continue;

                        // Every isoform added above was built as a ProteinIsoform, so this cast
                        // holds for all of them.
                        var isoformViewModel = IsoformViewModel.Create((ProteinIsoform)isoform, mass, maxExpansionMass);
                        isoformViewModel.GetProteoformCount(isoform);
                        isoformViewModels.Add(isoformViewModel);
                        sequenceSet.Add(isoform.Sequence);
                    }
                }
            });
            return isoformViewModels;
        }


        /// <summary>
        /// Builds the entries first and only then picks a writer. Path.GetExtension is compared
        /// case-sensitively here, so ".PSDB" or any other extension writes nothing, although
        /// GenerateProteinEntries has already run and may have shown messages.
        /// </summary>
        public static void WriteEntriesNew(string outputFile, ICollection<IsoformViewModel> isoformViewModels, ICoreInformationProvider infoProvider)
        {


            var proteinEntryProteoforms = GenerateProteinEntries(isoformViewModels, infoProvider);

            if (Path.GetExtension(outputFile) == ".psdb")
            {
                // The include predicate accepts every entry.
                CreateDatabase(outputFile, proteinEntryProteoforms, infoProvider, x => true);
                return;
            }

            if (Path.GetExtension(outputFile) == ".xml")
            {
                WriteXml(outputFile, infoProvider, proteinEntryProteoforms);
                return;
            }

            if (Path.GetExtension(outputFile) == ".fastp")
            {
                WriteFastp(outputFile, infoProvider, proteinEntryProteoforms);
                return;
            }
        }


        /// <summary>
        /// Pairs each isoform view model with an entry and its serialised proteoforms. A view model
        /// whose amino-acid views were never built (both SelectedAminoAcidViewModel and
        /// AminoAcidViewModels are null) is rebuilt from its stored isoform. Any other view model
        /// produces its entry through CreateProteinEntry(true).
        /// </summary>
        private static List<Tuple<IProteinEntry, List<IProformaChemicalProteoform>>> GenerateProteinEntries(ICollection<IsoformViewModel> isoformViewModels, ICoreInformationProvider infoProvider)
        {
            var proteinEntryProteoforms = new List<Tuple<IProteinEntry, List<IProformaChemicalProteoform>>>();

            foreach (var isoformViewModel in isoformViewModels)
            {
                if (isoformViewModel.SelectedAminoAcidViewModel == null && isoformViewModel.AminoAcidViewModels == null)
                {
                    var proteforms = GetProteforms(infoProvider, isoformViewModel);

                    // If the view model holds a current feature list, that list replaces the
                    // stored isoform's features on a new single-isoform entry.
                    if (isoformViewModel.CurrentProteinFeatures != null)
                    {
                        var features2 = new List<IProteinFeature>();
                        foreach (var feature in isoformViewModel.CurrentProteinFeatures)
                        {
                            // A feature that starts before 0 or ends at or past the sequence
                            // length is dropped with a message. For example, with a 100-residue
                            // sequence an EndIndex of 100 is rejected and 99 is accepted. One
                            // message box is shown for each dropped feature.
                            if (feature.StartIndex < 0 || feature.EndIndex >= isoformViewModel.Sequence.Length)
                            {
                                MessageBox.Show("Feature for " + isoformViewModel.Accession + "  skipped because of problem with index.");
                            }
                            else
                            {
                                features2.Add(feature);
                            }
                        }


                        var parameterProteinEntry = new ProteinEntry(isoformViewModel.Accession, isoformViewModel.ProteinAnnotatorProteinIsoform.ProteinEntry.GeneName, isoformViewModel.Description, isoformViewModel.ProteinAnnotatorProteinIsoform.ProteinEntry.TaxonId);
                        var parameterProteinIsoform = new ProteinIsoform(isoformViewModel.Accession, parameterProteinEntry, isoformViewModel.Description, isoformViewModel.Sequence);
                        // The same hyphen rule as in the .fastp reader decides whether the isoform
                        // is canonical.
                        if(isoformViewModel.Accession.Contains("-")){
                            parameterProteinIsoform.IsCanonical = false;
                        }else{
                            parameterProteinIsoform.IsCanonical = true;
                        }
                        parameterProteinIsoform.Features = features2;
                        // The new entry holds only this one isoform, with the filtered features.
                        parameterProteinEntry.Isoforms = new List<IProteinIsoform>(new[] { parameterProteinIsoform });

                        proteinEntryProteoforms.Add(Tuple.Create((IProteinEntry)parameterProteinEntry, proteforms));
                        continue;
                    }

                    var proteinEntry = new ProteinEntry(isoformViewModel.Accession, isoformViewModel.ProteinAnnotatorProteinIsoform.ProteinEntry.GeneName, isoformViewModel.Description, isoformViewModel.ProteinAnnotatorProteinIsoform.ProteinEntry.TaxonId);
                    // Without a current feature list, the original isoform object is reused
                    // unchanged inside a new entry.
                    proteinEntry.Isoforms = new List<IProteinIsoform>(new[] { isoformViewModel.ProteinAnnotatorProteinIsoform });
                    proteinEntryProteoforms.Add(Tuple.Create((IProteinEntry)proteinEntry, proteforms));

                    continue;
                }

                var proteinEntryInf = isoformViewModel.CreateProteinEntry(true);
                var proteformsInf = GetProteforms(infoProvider, isoformViewModel);
                proteinEntryProteoforms.Add(Tuple.Create(proteinEntryInf, proteformsInf));


            }

            return proteinEntryProteoforms;
        }

        /// <summary>
        /// Turns each proteoform view model into a ProForma proteoform. If its amino-acid views
        /// exist, the modifications are rebuilt from what the user has selected; otherwise its
        /// stored modifications are used and no terminal modifications are written. Returns an
        /// empty list when there are no proteoforms.
        /// </summary>
        private static List<IProformaChemicalProteoform> GetProteforms(ICoreInformationProvider infoProvider, IsoformViewModel isoformViewModel)
        {
            if (isoformViewModel.ProteoformViewModels == null || isoformViewModel.ProteoformViewModels.Count == 0)
            {
                return new List<IProformaChemicalProteoform>();
            }

            var proteoformWriteOut = new List<IProformaChemicalProteoform>();

            foreach (var proteoformViewModel in isoformViewModel.ProteoformViewModels)
            {
                if (proteoformViewModel.AminoAcidViewModels != null)
                {
                    var indexedModificationIdentifiers = new List<IIndexedModificationIdentifier>();

                    foreach (var aminoAcidViewModel in proteoformViewModel.AminoAcidViewModels)
                    {
                        if (aminoAcidViewModel.ModificationLists != null)
                            if(aminoAcidViewModel != null){
                                if(aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null){
                                foreach (var pointModificationRoleViewModel in aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected))
                                {
                                    // Every selected point modification at a residue becomes an
                                    // identifier at that residue's index.
                                    indexedModificationIdentifiers.Add(
                                        new IndexedModificationIdentifier(
                                        new ModificationIdentifier(pointModificationRoleViewModel.Modification.ModificationSetId,
                                        pointModificationRoleViewModel.Modification.ModificationId),
                                        aminoAcidViewModel.Index, 1));
                                }
                            }
                        }

                        if (aminoAcidViewModel.CustomModificationCollection != null)
                        if(aminoAcidViewModel != null){
                            if (aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                            {
                                foreach (var customModification in aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected))
                                {
                                    // When a custom modification has both a formula and a mass,
                                    // the formula wins; one with neither adds nothing.
                                    if (customModification.Formula != null)
                                    {
                                        // The formula text is parsed against the same provider
                                        // that is later used to compute masses.
                                        var formulaObject = ChemicalFormula.ParseString(customModification.Formula, infoProvider);

                                        indexedModificationIdentifiers.Add(
                                            new IndexedModificationIdentifier(
                                            new CustomFormulaModification(formulaObject, customModification.ModName),
                                            aminoAcidViewModel.Index, 1));
                                    }
                                    else if (customModification.MonoMass != null)
                                    {
                                        indexedModificationIdentifiers.Add(
                                            new IndexedModificationIdentifier(
                                                new CustomMassModification((double)customModification.MonoMass, customModification.ModName),
                                            aminoAcidViewModel.Index, 1));
                                    }
                                }
                            }
                        }
                    }

                    var chemicalProteoform = new ChemicalProteoform(proteoformViewModel.Sequence)
                    { Modifications = indexedModificationIdentifiers };


                    ICollection<IModificationIdentifier> nTermModifications = null;
                    ICollection<IModificationIdentifier> cTermModifications = null;


                    // Both terminal lists are created even when no terminal view model exists, so
                    // ConvertChemicalProteoform receives empty lists rather than null on this
                    // path.
                    nTermModifications = new List<IModificationIdentifier>();

                    if(proteoformViewModel.NTermAminoAcidViewModel != null)
                    if(proteoformViewModel.NTermAminoAcidViewModel.ModificationLists != null)
                    if(proteoformViewModel.NTermAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null){
                        foreach (var pointModificationRoleViewModel in proteoformViewModel.NTermAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected))
                        {
                            nTermModifications.Add(new ModificationIdentifier(pointModificationRoleViewModel.Modification.ModificationSetId, pointModificationRoleViewModel.Modification.ModificationId));
                        }
                   }

                    if(proteoformViewModel.NTermAminoAcidViewModel != null)
                    if (proteoformViewModel.NTermAminoAcidViewModel.CustomModificationCollection != null)
                    {
                        // Selected custom N-terminal modifications follow the same rule as residue
                        // modifications: a formula first, otherwise a monoisotopic mass.
                        foreach (var customModification in proteoformViewModel.NTermAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected))
                        {
                            if (customModification.Formula != null)
                            {
                                var formulaObject = ChemicalFormula.ParseString(customModification.Formula, infoProvider);
                                nTermModifications.Add(new CustomFormulaModification(formulaObject, customModification.ModName));
                            }
                            else if (customModification.MonoMass != null)
                            {
                                nTermModifications.Add(new CustomMassModification((double)customModification.MonoMass, customModification.ModName));
                            }
                        }
                    }


                    cTermModifications = new List<IModificationIdentifier>();

                    if(proteoformViewModel.CTermAminoAcidViewModel != null)
                    if (proteoformViewModel.CTermAminoAcidViewModel.ModificationLists != null)
                    if (proteoformViewModel.CTermAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                    {
                        foreach (var pointModificationRoleViewModel in proteoformViewModel.CTermAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected))
                        {
                            cTermModifications.Add(
                                new ModificationIdentifier(pointModificationRoleViewModel.Modification.ModificationSetId, pointModificationRoleViewModel.Modification.ModificationId));
                        }
                    }

                    if(proteoformViewModel.CTermAminoAcidViewModel != null)
                    if (proteoformViewModel.CTermAminoAcidViewModel.CustomModificationCollection != null)
                    {
                        // The C-terminal side repeats the N-terminal rules for selected point and
                        // custom modifications.
                        foreach (var customModification in proteoformViewModel.CTermAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected))
                        {
                            if (customModification.Formula != null)
                            {
                                var formulaObject = ChemicalFormula.ParseString(customModification.Formula, infoProvider);
                                cTermModifications.Add(new CustomFormulaModification(formulaObject, customModification.ModName));
                            }
                            else if (customModification.MonoMass != null)
                            {
                                cTermModifications.Add(new CustomMassModification((double)customModification.MonoMass, customModification.ModName));
                            }
                        }
                    }


                    // The view model's disulfides are passed on so that they are written as paired
                    // cross-link tags.
                    var tuple = ConvertChemicalProteoform(chemicalProteoform, proteoformViewModel.Disulfides, nTermModifications, cTermModifications, infoProvider);

                    proteoformWriteOut.Add(tuple);
                }
                else
                {
                    // The null terminal lists mean that no terminal descriptors are written for a
                    // proteoform whose amino-acid views were never built.
                    var tuple = ConvertChemicalProteoform(
                        new ChemicalProteoform(proteoformViewModel.Sequence)
                        { Modifications = proteoformViewModel.Modifications }, proteoformViewModel.Disulfides, null, null, infoProvider);
                    proteoformWriteOut.Add(tuple);
                }
            }

            return proteoformWriteOut;
        }

        /// <summary>
        /// Builds a ProFormaTerm from residue tags, cross-link tags and terminal descriptors,
        /// writes it with ProFormaWriter, and returns it together with the proteoform's
        /// monoisotopic and average masses. Only the PSI-MOD, Unimod, RESID, CustomMass and
        /// CustomFormula sets produce tags; modifications from any other set are left out of the
        /// string.
        /// </summary>
        public static IProformaChemicalProteoform ConvertChemicalProteoform(IChemicalProteoform chemicalProteoform, ICollection<IProteinFeature> disulfides, ICollection<IModificationIdentifier> nTermMods, ICollection<IModificationIdentifier> cTermMods, ICoreInformationProvider provider)
        {
            var proformaTags = new List<ProFormaTag>();

            if (chemicalProteoform.Modifications != null)
            {
                foreach (var indexModificationIdentifier in chemicalProteoform.Modifications)
                {
                    // The resolved modification is used only in the custom mass and formula
                    // branches; the named-set branches read the identifier itself.
                    indexModificationIdentifier.TryGetModification(out var modification);

                    if (indexModificationIdentifier.ModificationSetId == "PSI-MOD")
                    {
                        // PSI-MOD ids are padded to five digits, so id 34 is written "MOD:00034".
                        proformaTags.Add(new ProFormaTag(indexModificationIdentifier.Index,
                            new[]
                            {
                                new ProFormaDescriptor(ProFormaKey.Identifier, ProFormaEvidenceType.PsiMod,
                                $"MOD:{indexModificationIdentifier.ModificationId:D5}")

                            }));
                    }
                    else if (indexModificationIdentifier.ModificationSetId == "Unimod")
                    {
                        proformaTags.Add(new ProFormaTag(indexModificationIdentifier.Index,
                            new[]
                            {
                                new ProFormaDescriptor(ProFormaKey.Identifier, ProFormaEvidenceType.Unimod,
                                $"UNIMOD:{indexModificationIdentifier.ModificationId}")
                            }));
                    }
                    else if (indexModificationIdentifier.ModificationSetId == "RESID")
                    {
                        // RESID ids are padded to four digits after "AA", so id 5 is written
                        // "RESID:AA0005".
                        proformaTags.Add(new ProFormaTag(indexModificationIdentifier.Index,
                            new[]
                            {
                                new ProFormaDescriptor(ProFormaKey.Identifier, ProFormaEvidenceType.Unimod,
                                $"RESID:AA{indexModificationIdentifier.ModificationId:D4}")
                            }));
                    }
                    else if (modification.ModificationSetId == "CustomMass")
                    {
                        var customModificationDelta = modification.GetDeltaMass(MassType.Monoisotopic);

                        // A zero or positive delta gets an explicit plus sign, so 15.99 is written
                        // "+15.99", while a negative delta keeps its own minus sign, as in
                        // "-18.01".
                        if (customModificationDelta >= 0)
                        {
                            proformaTags.Add(new ProFormaTag(indexModificationIdentifier.Index,
                            new[]
                            {
                                new ProFormaDescriptor(ProFormaKey.Mass, $"+{customModificationDelta}")
                            }));
                        }
                        else
                        {
                            proformaTags.Add(new ProFormaTag(indexModificationIdentifier.Index,
                            new[]
                            {
                                new ProFormaDescriptor(ProFormaKey.Mass, $"{customModificationDelta}")
                            }));
                        }
                    }
                    else if (modification.ModificationSetId == "CustomFormula")
                    {
                        proformaTags.Add(new ProFormaTag(indexModificationIdentifier.Index,
                            new[]
                            {
                                new ProFormaDescriptor(ProFormaKey.Formula, modification.GetChemicalFormula().GetChemicalFormulaString()?? "")
                            }));
                    }
                }
            }

            if (disulfides != null)
            {
                // Cross-links are numbered from 1 in the order of the disulfide list; two
                // disulfides give XL1 and XL2.
                var id = 1;
                foreach (var disulfidePair in disulfides)
                {
                    // The start residue carries the PSI-MOD identifier together with the link
                    // label.
                    proformaTags.Add(new ProFormaTag(disulfidePair.StartIndex,
                        new[]
                        {
                            new ProFormaDescriptor(ProFormaKey.Identifier, ProFormaEvidenceType.PsiMod, $"MOD:00034#XL{id}")
                        }));

                    // The end residue carries only the matching "#XL" label, which ties it to its
                    // partner.
                    proformaTags.Add(new ProFormaTag(disulfidePair.EndIndex,
                        new[]
                        {
                            new ProFormaDescriptor(ProFormaKey.None, ProFormaEvidenceType.None, $"#XL{id}")
                        }));
                    id++;
                }
            }

            var nTermMods1 = new List<ProFormaDescriptor>();
            if (nTermMods != null)
            {
                foreach (var mod in nTermMods)
                {
                    // A terminal modification is tried first as a custom mass; if it is one, the
                    // continue skips the remaining checks.
                    if (mod.TryGetModification(out var nTermModification))
                    {
                        if (nTermModification is CustomMassModification customMassModification)
                        {
                            var customModificationDelta = customMassModification.GetDeltaMass(MassType.Monoisotopic);
                            if (customModificationDelta >= 0)
                            {
                                nTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Mass, $"+{customModificationDelta}"));
                            }
                            else
                            {
                                nTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Mass, $"{customModificationDelta}"));
                            }

                            continue;
                        }
                    }

                    if (mod.TryGetModification(out var nTermModificationTwo))
                    {
                        // Next it is tried as a custom formula; if it is neither, it is looked up
                        // in the provider and written by its set.
                        if (nTermModificationTwo is CustomFormulaModification customFormulaModification)
                        {
                            nTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Formula, customFormulaModification.GetChemicalFormula().GetChemicalFormulaString() ?? ""));
                            continue;
                        }
                    }


                    // A terminal modification from any set other than the three below adds no
                    // descriptor.
                    var normalMod = provider.GetModification(mod);

                    if (normalMod.ModificationSetId == "PSI-MOD")
                    {
                        nTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Identifier, ProFormaEvidenceType.PsiMod,
                            $"MOD:{normalMod.ModificationId:D5}"));
                    }
                    else if (normalMod.ModificationSetId == "Unimod")
                    {
                        nTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Identifier, ProFormaEvidenceType.Unimod,
                            $"UNIMOD:{normalMod.ModificationId}"));
                    }
                    else if (normalMod.ModificationSetId == "RESID")
                    {
                        nTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Identifier, ProFormaEvidenceType.Unimod,
                            $"RESID:AA{normalMod.ModificationId:D4}"));
                    }
                }
            }

            var cTermMods1 = new List<ProFormaDescriptor>();
            if (cTermMods != null)
            {
                foreach (var mod in cTermMods)
                {
                    // C-terminal modifications are handled exactly like the N-terminal ones above.
                    if (mod.TryGetModification(out var cTermModification))
                    {
                        if (cTermModification is CustomMassModification customMassModification)
                        {
                            var customModificationDelta = customMassModification.GetDeltaMass(MassType.Monoisotopic);
                            if (customModificationDelta >= 0)
                            {
                                cTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Mass, $"+{customModificationDelta}"));
                            }
                            else
                            {
                                cTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Mass, $"{customModificationDelta}"));
                            }

                            continue;
                        }
                    }

                    if (mod.TryGetModification(out var cTermModificationTwo))
                    {
                        if (cTermModificationTwo is CustomFormulaModification customFormulaModification)
                        {
                            cTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Formula, customFormulaModification.GetChemicalFormula().GetChemicalFormulaString() ?? ""));
                            continue;
                        }
                    }


                    var normalMod = provider.GetModification(mod);

                    if (normalMod.ModificationSetId == "PSI-MOD")
                    {
                        cTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Identifier, ProFormaEvidenceType.PsiMod,
                            $"MOD:{normalMod.ModificationId:D5}"));
                    }
                    else if (normalMod.ModificationSetId == "Unimod")
                    {
                        cTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Identifier, ProFormaEvidenceType.Unimod,
                            $"UNIMOD:{normalMod.ModificationId}"));
                    }
                    else if (normalMod.ModificationSetId == "RESID")
                    {
                        cTermMods1.Add(new ProFormaDescriptor(ProFormaKey.Identifier, ProFormaEvidenceType.Unimod,
                            $"RESID:AA{normalMod.ModificationId:D4}"));
                    }
                }
            }

            // The terminal arrays may be empty, in which case the term has no terminal
            // modifications.
            var proformaStructuredSequence = new ProFormaTerm(chemicalProteoform.Sequence,
                proformaTags, nTermMods1.ToArray(), cTermMods1.ToArray());

            var proformaSequence = new ProFormaWriter().WriteString(proformaStructuredSequence);

            // The mass is computed from the chemical proteoform through the provider, not parsed
            // back from the ProForma string.
            var mass = chemicalProteoform.GetProteoformMass(provider);
            var massMono = mass.GetMass(MassType.Monoisotopic);
            var massAvg = mass.GetMass(MassType.Average);
            return new ProformaChemicalProteoform(proformaSequence, massMono, massAvg, false);
        }

        /// <summary>
        /// Creates the SQLite database, writes metadata taken from the file name and the current
        /// time, loads all entries, and then loads the curated proteoforms of each entry that has
        /// any. The load is committed before the count metadata is written.
        /// </summary>
        private static void CreateDatabase(string path, List<Tuple<IProteinEntry, List<IProformaChemicalProteoform>>> proteinEntryProteoforms, ICoreInformationProvider infoProvider, Func<IProteinEntry, bool> include)
        {

            var dba = new SQLiteApcDatabaseAdmin(path);
            dba.CreateDatabase(true);

            dba.WriteMetadata("databaseName", Path.GetFileNameWithoutExtension(path), false);
            dba.WriteMetadata("description", Path.GetFileNameWithoutExtension(path), false);
            // The date is the local time formatted with the current culture.
            dba.WriteMetadata("Date", DateTime.Now.ToString(), false);



            var loader = new SQLiteApcDatabaseLoader(path);
            var proteinEntries = proteinEntryProteoforms.Select(x => x.Item1).ToArray();
            loader.LoadProteinEntries(proteinEntries);
            int totalCount = 0;

            foreach (var prt in proteinEntryProteoforms)
            {
                if (prt.Item2.Count > 0)
                {
                    totalCount += prt.Item2.Count;
                    // Proteoforms are attached to their entry through its accession number, so the
                    // entries must already have been loaded by LoadProteinEntries.
                    loader.LoadCuratedProteoforms(prt.Item1.AccessionNumber, prt.Item2, infoProvider);
                }
            }

            loader.Commit();


            dba.WriteMetadata("totalGeneCount", proteinEntries.Count().ToString(), false);
            dba.WriteMetadata("totalFormCount", proteinEntries.Count().ToString(), false);
            // totalProteoformCount is the sum of the proteoform lists that were loaded.
            dba.WriteMetadata("totalProteoformCount", totalCount.ToString(), false);
        }

        /// <summary>
        /// Only the entries are passed to the XML writer; the curated proteoforms in each tuple are
        /// not written to XML.
        /// </summary>
        private static void WriteXml(string outputFile, ICoreInformationProvider infoProvider, List<Tuple<IProteinEntry, List<IProformaChemicalProteoform>>> expandedProteinEntries)
        {
            var xmlWriter = new UniProtXmlWriter();
            xmlWriter.WriteEntries(expandedProteinEntries.Select(x => x.Item1), outputFile, infoProvider, true, false);
        }

        /// <summary>
        /// The .fastp writer receives the whole tuples, so the proteoforms are written along with
        /// their entries.
        /// </summary>
        private static void WriteFastp(string outputFile, ICoreInformationProvider infoProvider, List<Tuple<IProteinEntry, List<IProformaChemicalProteoform>>> expandedProteinEntries)
        {
            var proformaWriter = new ProformaFastaWriter();
            proformaWriter.WriteEntries(expandedProteinEntries, outputFile, infoProvider);
        }

        /// <summary>
        /// Loads the template custom modifications from a JSON file in the application's folder
        /// under the user's Documents. If that file does not exist, the folder is created and a
        /// file of the same name in the shared public Documents folder is moved into it. Returns
        /// null when neither location has the file.
        /// </summary>
        public static ICollection<TemplateCustomModification> GetTemplateCustomModifications(){

            var jsonFolder1 = Path.Combine($"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)}\\ExampleVendor\\custom_modifications.json");

            if (!File.Exists(jsonFolder1)){
                    if (!Directory.Exists(Path.Combine($"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)}\\ExampleVendor"))){
                        Directory.CreateDirectory(Path.Combine($"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)}\\ExampleVendor"));
                    }

                    var jsonFolder2 = Path.Combine($"{Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)}\\ExampleVendor\\custom_modifications.json");

                    if (File.Exists(jsonFolder2)){
                        // The file is moved, not copied, so it leaves the shared folder and later
                        // calls find it in the user's folder. The destination is known not to
                        // exist at this point, so File.Move does not collide with it.
                        File.Move(jsonFolder2, jsonFolder1);
                    }
                }

                if (File.Exists(jsonFolder1)){
                    // Reads the whole file and deserialises it with System.Text.Json; malformed
                    // JSON makes the deserialiser throw.
                    var templateCustomModifications = System.Text.Json.JsonSerializer.Deserialize<TemplateCustomModifications>(
                        File.ReadAllText(jsonFolder1));
                    return templateCustomModifications !.templateCustomModifications;
                }

                return null;

        }
    }
}
