/*
 * Plain data classes for the content of an experiment file: experiments with intact and fragment
 * mass nodes, analyses with search parameters and tag lists, and results down to hits, matched
 * fragments and single matches. PufParser fills them. Their constructors create each collection up
 * front so the parser can Add without null checks, while single-object members such as Database,
 * Sequence and Results stay null until an element supplies them. PufMassNode also has two
 * factories that build a node from a NeutralMass and fill the monoisotopic or the average fields
 * according to its mass type.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using TopDown.InstrumentData;
using TopDown.Tools;

#endregion

namespace TopDown.IO
{
    public class PufExperiment
    {
		public PufExperiment()
		{
			Intacts = new Collection<PufMassNode>();
			Fragments = new List<PufMassNode>();
			Analyses = new Collection<PufAnalysis>();
			Ids = new Collection<int>();
		}

        public int Id { get; set; }
        public string Source { get; set; }
        public string Comment { get; set; }
        public string FragmentationMethod { get; set; }
        public string IonType { get; set; }
        public ICollection<PufMassNode> Intacts { get; set; }
        public ICollection<PufMassNode> Fragments { get; set; }
		public ICollection<PufAnalysis> Analyses { get; set; }
		public ICollection<int> Ids { get; set; }

        /// <summary>
        /// Replaces Fragments with a new sorted List instead of sorting in place, so references to
        /// the old collection keep the old order. OrderBy is stable, so equal masses keep their
        /// previous relative order.
        /// </summary>
        public void SortFragmentsByMonoisotopicMass()
        {
            Fragments = new List<PufMassNode>(from x in Fragments orderby x.MonoisotopicMass select x);
        }
    }

    /// <summary>
    /// The debugger shows the monoisotopic mass, which is 0 for nodes built from average masses.
    /// </summary>
    [DebuggerDisplay("{MonoisotopicMass}")]
    public class PufMassNode
    {
        /// <summary>
        /// Picks the charge-state m/z nearest to targetMz, and the strict comparison keeps the
        /// first of equal distances. Example: observations at 500.2 and 600.3 with target 590 give
        /// distances 89.8 and 10.3, so 600.3 is stored. With no observations the m/z stays 0, and a
        /// mass type other than monoisotopic or average leaves only Intensity set.
        /// </summary>
        public static PufMassNode CreateIntactFromNeutralMass(NeutralMass neutralMass, double targetMz)
        {
            var massNode = new PufMassNode();
            massNode.Intensity = neutralMass.Intensity;
            var difference = Double.PositiveInfinity;
            var mz = 0.0;

            foreach (var chargeState in neutralMass.ChargeStateObservations)
            {
                var localDifference = Math.Abs(chargeState.Mz - targetMz);
                if (localDifference < difference)
                {
                    difference = localDifference;
                    mz = chargeState.Mz;
                }
            }

            if (neutralMass.MassType == MassType.Monoisotopic)
            {
                massNode.MonoisotopicMass = neutralMass.Mass;
                massNode.MonoisotopicMz = mz;
            }
            else if (neutralMass.MassType == MassType.Average)
            {
                massNode.AverageMass = neutralMass.Mass;
                massNode.AverageMz = mz;
            }

            return massNode;
        }

        /// <summary>
        /// Uses the first charge-state observation's m/z, or 0 when there is none; the mass type
        /// picks the fields as in the intact factory.
        /// </summary>
        public static PufMassNode CreateFragmentFromNeutralMass(NeutralMass neutralMass)
        {
            var massNode = new PufMassNode();

            massNode.Intensity = neutralMass.Intensity;
            var chargeState = neutralMass.ChargeStateObservations.FirstOrDefault();
            var mz = 0.0;

            if(chargeState != null)
                mz = chargeState.Mz;

            if (neutralMass.MassType == MassType.Monoisotopic)
            {
                massNode.MonoisotopicMass = neutralMass.Mass;
                massNode.MonoisotopicMz = mz;
            }
            else if (neutralMass.MassType == MassType.Average)
            {
                massNode.AverageMass = neutralMass.Mass;
                massNode.AverageMz = mz;
            }

            return massNode;
        }

        public int Id { get; set; }
        public double MonoisotopicMass { get; set; }
        public double MonoisotopicMz { get; set; }
        public double AverageMass { get; set; }
        public double AverageMz { get; set; }
        public double Intensity { get; set; }
    }

    public class PufAnalysis
    {
		public PufAnalysis()
		{
			SearchParameters = new Collection<PufSearchParameter>();
			PtmList = new Collection<PufSearchParameter>();
			FixedModificationList = new Collection<PufSearchParameter>();
			TerminalModificationList = new Collection<PufSearchParameter>();
			GeneIdList = new Collection<PufSearchParameter>();
			HitCriteria = new PufHitCriteria();
			TagLists = new Collection<PufTagList>();
		}

        public int Id { get; set; }
        public string Type { get; set; }
        public string Comment { get; set; }
        public ICollection<PufSearchParameter> SearchParameters { get; set; }
        public ICollection<PufSearchParameter> PtmList { get; set; }
        public ICollection<PufSearchParameter> FixedModificationList { get; set; }
        public ICollection<PufSearchParameter> TerminalModificationList { get; set; }
        public ICollection<PufSearchParameter> GeneIdList { get; set; }
        public PufHitCriteria HitCriteria { get; set; }
        public PufDatabase Database { get; set; }
        public PufSequence Sequence { get; set; }
        public ICollection<PufTagList> TagLists { get; set; }
        /// <summary>
        /// Stays null when no results element was parsed, so callers must check it before reading
        /// hit lists.
        /// </summary>
        public PufResults Results { get; set; }
    }

    /// <summary>
    /// A parameter collection that also carries the max attribute of hit_criteria, 0 when that
    /// attribute is absent.
    /// </summary>
    public class PufHitCriteria : Collection<PufSearchParameter>
    {
        public int Max { get; set; }
    }

    /// <summary>
    /// An element's name and text, plus every attribute it carried, in document order.
    /// </summary>
    public class PufSearchParameter : PufNameValuePair
    {
        public PufSearchParameter(string name, string value) : base(name, value)
        {
			Attributes = new Collection<PufNameValuePair>();
        }

        public ICollection<PufNameValuePair> Attributes { get; set; }
    }

    public class PufNameValuePair
    {
        public PufNameValuePair(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class PufDatabase
    {
        public string InternalName { get; set; }
        public string DisplayName { get; set; }
    }

    public class PufTagList
    {
        public string TagString { get; set; }
        public string FragmentsUsed { get; set; }
    }

    /// <summary>
    /// HitLists holds one entry per hit_list element, in document order.
    /// </summary>
    public class PufResults
    {
		public PufResults()
		{
			HitLists = new Collection<PufHitList>();
		}

        public string Legend { get; set; }
        public IList<PufHitList> HitLists { get; set; }
    }

    public class PufHitList
    {
		public PufHitList()
		{
			Hits = new Collection<PufHit>();
		}

        public int IntactId { get; set; }
        public ICollection<PufHit> Hits { get; set; }
    }

    /// <summary>
    /// The constructor creates every collection and the nested sequence and fragment list, so a hit
    /// parsed from sparse XML has empty rather than null members.
    /// </summary>
    public class PufHit
    {
		public PufHit()
		{
			Scores = new Collection<PufNameValuePair>();
			MatchingSequence = new PufSequence();
			MatchingFragmentList = new PufMatchingFragmentList();
			MatchingTagList = new Collection<string>();
		}

        public int Id { get; set; }
        public int MatchingGeneId { get; set; }
        public int ProteinForm { get; set; }
        public string Description { get; set; }
        public string BasicSeq { get; set; }
        public bool Signalp { get; set; }
        public bool Propep { get; set; }
        public PufSequence MatchingSequence { get; set; }
        public int SequenceLength { get; set; }
        public double TheoreticalMass { get; set; }
        public double MassDifferenceDa { get; set; }
        public double MassDifferencePPM { get; set; }
        public double SeqTagScore { get; set; }
        public ICollection<string> MatchingTagList { get; set; }
        public ICollection<PufNameValuePair> Scores { get; set; }
        public PufMatchingFragmentList MatchingFragmentList { get; set; }
    }

    public class PufSequence
    {
        public string Resid { get; set; }
        public string Format { get; set; }
        public string Display { get; set; }
    }

    public class PufMatchingFragmentList
    {
		public PufMatchingFragmentList()
		{
			MatchingFragments = new Collection<PufMatchingFragment>();
		}

        /// <summary>
        /// Total and the B, C, Y and Zdot counts come from attributes of matching_fragment_list and
        /// default to 0 when absent.
        /// </summary>
        public int Total { get; set; }
		public int AIons { get; set; }
        public int BIons { get; set; }
		public int CIons { get; set; }
		public int XIons { get; set; }
		public int YIons { get; set; }
        public int ZdotIons { get; set; }
        public ICollection<PufMatchingFragment> MatchingFragments { get; set; }

    }

    /// <summary>
    /// One theoretical fragment, with the observed matches parsed from its match children.
    /// </summary>
    public class PufMatchingFragment
    {
		public PufMatchingFragment()
		{
			Matches = new Collection<PufMatch>();
		}

        public string Name { get; set; }
        public double TheoreticalMass { get; set; }
        public ICollection<PufMatch> Matches { get; set; }
    }
}
