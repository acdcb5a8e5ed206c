using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using TopDown.Biochemistry;
using TopDown.Interfaces;
using TopDown.Proteomics;

namespace TopDown.Database
{
    /// <summary>
    /// Defines the steps that create and load the index database, plus the conversion of a protein
    /// entry into a ProteinForm with computed masses.
    /// </summary>
    public abstract class TopDownDataSource
    {
        #region Create and Load Functions
        public abstract void DBIndex_CreateDBIndexDatabase();
        public abstract void DBIndex_Create_AminoAcidTable();
        public abstract void DBIndex_Load_AminoAcidTable(string fromFileName,
            string fieldsTerminatedBy,
            bool clearAndOverwrite);
        public abstract void DBIndex_Create_DBbyPtmTable();
        public abstract void DBIndex_Create_DBInfoTable();
        public abstract void DBIndex_Create_FixedModTable();
        public abstract void DBIndex_Load_FixedModTable(string fromFileName,
            string fieldsTerminatedBy,
             bool clearAndOverwrite);
        public abstract void DBIndex_Create_PatchInfoTable();
        public abstract void DBIndex_Load_PatchInfoTable(string fromFileName,
            string fieldsTerminatedBy,
            bool clearAndOverwrite);
        public abstract void DBIndex_Create_PtmTable();
        public abstract void DBIndex_Load_PtmTable(string fromFileName,
            string fieldsTerminatedBy,
            bool clearAndOverwrite);
        public abstract void DBIndex_Create_PtmTypeTable();
        public abstract void DBIndex_Load_PtmTypeTable(string fromFileName,
            string fieldsTerminatedBy,
            bool clearAndOverwrite);
        public abstract void DBIndex_Create_ResidSwissProtTable();
        public abstract void DBIndex_Load_ResidSwissProtTable(string fromFileName,
            string fieldsTerminatedBy,
             bool clearAndOverwrite);

        /// <summary>
        /// Optional progress output. When it is null, every Write and WriteLine does nothing.
        /// </summary>
        public TextWriter Writer { get; set; }

        protected void WriteLine(string line)
        {
            Writer?.WriteLine(line);
        }
        protected void WriteLine(object line) {
            Writer?.WriteLine(line);
        }
        protected void Write(object o)
        {
            Writer?.Write(o);
        }

        /// <summary>
        /// Create the DBIndex database and tables if they don't already exist.
        /// </summary>
        public void DBIndex_CreateDatabase()
        {
            WriteLine("Creating DBIndex");
            this.DBIndex_CreateDBIndexDatabase();
            this.DBIndex_Create_AminoAcidTable();
            this.DBIndex_Create_DBbyPtmTable();
            this.DBIndex_Create_DBInfoTable();
            this.DBIndex_Create_FixedModTable();
            this.DBIndex_Create_PatchInfoTable();
            this.DBIndex_Create_PtmTable();
            this.DBIndex_Create_PtmTypeTable();
            this.DBIndex_Create_ResidSwissProtTable();
        }

        /// <summary>
        /// Load the data into the DBIndex tables.
        /// </summary>
        /// <param name="aminoAcidDataFileLocation">Where is the amino acid data file</param>
        /// <param name="fixedModFileLocation">where is the fixed mod file located</param>
        /// <param name="patchInfoFileLocation">where is the patch info file located</param>
        /// <param name="ptmFileLocation">where is the ptm file located</param>
        /// <param name="ptmTypeFileLocation">where is the ptm type file located</param>
        /// <param name="residSwissProtFileLocation">where is the resid swiss prot file located.</param>
        /// <param name="fieldsTerminatedBy">What is the seperator of each field (i.e.  '|'   '\t').  No Default</param>
        /// <param name="overwiteExisting">whether to overwrite existing entries with the same primary key</param>
        public void DBIndex_LoadData(string aminoAcidDataFileLocation,
                                    string fixedModFileLocation,
                                    string patchInfoFileLocation,
                                    string ptmFileLocation,
                                    string ptmTypeFileLocation,
                                    string residSwissProtFileLocation,
                                    string fieldsTerminatedBy,
                                    bool overwiteExisting)
        {

            // Each table is loaded independently. If one load throws, the tables before it stay
            // loaded and the later ones are skipped.
            this.DBIndex_Load_AminoAcidTable(aminoAcidDataFileLocation, fieldsTerminatedBy, overwiteExisting);
            this.DBIndex_Load_FixedModTable(fixedModFileLocation, fieldsTerminatedBy, overwiteExisting);
            this.DBIndex_Load_PatchInfoTable(patchInfoFileLocation, fieldsTerminatedBy, overwiteExisting);
            this.DBIndex_Load_PtmTable(ptmFileLocation, fieldsTerminatedBy, overwiteExisting);
            this.DBIndex_Load_PtmTypeTable(ptmTypeFileLocation, fieldsTerminatedBy, overwiteExisting);
            this.DBIndex_Load_ResidSwissProtTable(residSwissProtFileLocation, fieldsTerminatedBy, overwiteExisting);
        }
        #endregion

        /// <summary>
        /// Builds a ProteinForm from an entry. Masses start at one water, then add each residue
        /// plus the delta of any RESID modification on it. The modified sequence puts "(id)" in
        /// front of the residue it modifies.
        /// </summary>
        public static ProteinForm ConvertProteinEntryToProteinForm(
            ISequenceFeatures pe,
            ICoreInformationProvider infoProvider,
            TopDown.Interfaces.IGeneSubmitter geneSubmitter = null)
        {

            var pf = new ProteinForm();
            // Met is set whenever the sequence starts with 'M'.
            pf.Met = pe.Sequence.StartsWith("M");
            bool hasPTMs = pe.IsModified || pe.Features.Count > 0;
            bool knownLength = pe.ContainsNTerminus && pe.ContainsCTerminus;
            pf.BasicSequence = !hasPTMs;
            // Known requires no modifications or features, both termini present, and not an
            // alternate isoform.
            pf.Known = !hasPTMs && knownLength && !pe.IsAlternateIsoform;

            // ToDictionary throws if two features share a StartIndex.
            var featuresByPos = pe.Features.OrderBy(f => f.StartIndex).ToDictionary(x => x.StartIndex);

            // The arrays are indexed by symbol - 'A'. Any residue character outside 'A'..'Z'
            // indexes out of range and throws.
            double[] aaMasses = new double[26];  //assuming 'A' is our lowest amino acid and Z is highest
            double[] aaAvgMasses = new double[26];
            foreach (var aa in infoProvider.GetResidues())
            {
                aaMasses[aa.Symbol - 'A'] = aa.GetMass(MassType.Monoisotopic);
                aaAvgMasses[aa.Symbol - 'A'] = aa.GetMass(MassType.Average);
            }

            // Starting from water accounts for the terminal H and OH. An empty sequence therefore
            // yields just the water mass.
            double avgMass = infoProvider.GetWaterMass(MassType.Average);
            double monoMass = infoProvider.GetWaterMass(MassType.Monoisotopic);
            int numBases = 0;
            int[] aaCounts = pf.AACounts;

            var seqModified = new StringBuilder();
            string sequence = pe.Sequence;
            for (int position = 0; position < sequence.Length; position++)
            {
                char aa = sequence[position];
                int aaIndex = aa - 'A';


                //check add PTM masses
                if (featuresByPos.ContainsKey(position))
                {
                    //if it's a ptm, we need to add it's masses if we know the residue and its mass
                    var feature = featuresByPos[position];
                    string setId = feature.ModificationSetId;
                    int modId = feature.ModificationId;

                    //got to special handle resid's becoming UniMods
                    if (feature.Type == Proteomics.ProteinFeatureType.Modification)
                    {
                        // A Modification feature that names a RESID modification keeps its id; one
                        // from another set (or none) is written as RESID 999.
                        if (setId != "RESID")
                        {
                            setId = "RESID";
                            modId = 999;
                        }

                        //Modifications larger than an amino acid won't have start/stop in the same place.
                        //although we don't have features that large at this time, the logic is present here
                        if (feature.StartIndex == position && feature.EndIndex != position)
                        {
                            // Also registers the feature at its end index, so a modification
                            // spanning several residues is visited again there. A single-residue
                            // modification is already registered at its one index.
                            featuresByPos.Add(feature.EndIndex, feature);
                        }
                    }

                    // Features that are not RESID are skipped; the residue itself is still added
                    // below.
                    if (setId == "RESID")
                    {
                        seqModified.Append(string.Format("({0})", modId));
                        if (geneSubmitter != null)
                        {
                            geneSubmitter.CountPtm(modId);
                        }

                        // If the modification is unknown, its "(id)" is still written into the
                        // sequence, but no delta mass is added.
                        var mod = infoProvider.GetModification(new ModificationIdentifier(setId, modId));
                        if (mod != null)
                        {
                            monoMass += mod.GetDeltaMass(MassType.Monoisotopic);
                            avgMass += mod.GetDeltaMass(MassType.Average);
                        }
                    }
                }

                //add masses
                monoMass += aaMasses[aaIndex];
                avgMass += aaAvgMasses[aaIndex];
                seqModified.Append(aa);
                numBases++;
                // This is the same array as pf.AACounts, so incrementing here fills the form's
                // counts directly.
                aaCounts[aaIndex]++;
            }

            pf.Sequence = seqModified.ToString();
            pf.MonoMass = monoMass;
            pf.AverageMass = avgMass;
            pf.NumBases = numBases;

            return pf;
        }
    }

    [DebuggerDisplay("{Sequence}")]
    public class ProteinForm
    {
        public ProteinForm()
        {
            AACounts = new int[26];
        }

        public int Id { get; set; }
        public string Sequence { get; set; }
        public double MonoMass { get; set; }
        public double AverageMass { get; set; }
        public int NumBases { get; set; }
        public bool Known { get; set; }
        public bool BasicSequence { get; set; }
        public bool Met { get; set; }
        /// <summary>
        /// Counts are indexed by letter - 'A'. For example, R = 'R' - 'A' = 17 and M = 12.
        /// </summary>
        public int A { get { return AACounts[0]; } }
        public int R { get { return AACounts[17]; } }
        public int K { get { return AACounts[10]; } }
        public int M { get { return AACounts[12]; } }

        public int[] AACounts { get; private set; }
        public int fid { get; set; }
    }

}
