/*
 * Enumerates the theoretical fragments of a residue chain and then expands them into charged ions
 * inside an m/z window. The factories resolve a sequence or proteoform into residues.
 * CreateFromResidues builds terminal prefixes and suffixes plus internal stretches, and shifts the
 * terminal ones by each requested ion type. It merges results with equal formulas into one
 * TheoreticalChemicalFragment that holds several named fragments. CreateSortedChargedIons then
 * spreads each merged fragment over a charge range and sorts the ions by first m/z.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Chemistry;
using TopDown.Interfaces;
using TopDown.Results;
using TopDown.MassSpectrometry;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
	public class TheoreticalFragmentation
	{
        #region Constructors

        private TheoreticalFragmentation()
        {
        }

        public TheoreticalFragmentation(ICollection<TheoreticalChemicalFragment> ions)
        {
            TheoreticalChemicalFragments = ions;
        }

        #endregion

	    #region Methods

	    /// <summary>
	    /// Each character is resolved to an amino acid by the provider. The chain is then
	    /// fragmented with a minimum size of two, internal fragments on and no terminal
	    /// modifications.
	    /// </summary>
	    public static TheoreticalFragmentation CreateFromSequence(string sequence, IEnumerable<IonType> ionTypes, ICoreInformationProvider coreInformationProvider)
	    {
	        return
	            CreateFromResidues(
	                sequence.Select(coreInformationProvider.GetAminoAcid).ToArray(), ionTypes, coreInformationProvider);
	    }

        public static TheoreticalFragmentation CreateFromProteoform(IChemicalProteoform proteoform, IEnumerable<IonType> ionTypes, ICoreInformationProvider informationProvider, int minimumFragmentSize = 2, bool includeInternalFragments = true)
        {
            var residues = proteoform.Sequence.Select(informationProvider.GetAminoAcid).ToArray();

            if (proteoform.Modifications != null)
            {
                foreach (var modification in proteoform.Modifications)
                {
                    var modification1 = informationProvider.GetModification(modification);
                    // A modification's Index addresses the residue array directly, so it is
                    // zero-based into Sequence. A second modification at the same index wraps the
                    // already modified residue again.
                    residues[modification.Index] = new ModifiedAminoAcid(residues[modification.Index], modification1);
                }
            }

            // Terminal modifications stay out of the residue array. They are handed on so
            // CreateFromResidues can fold their DiffFormula into the terminal fragments.
            var nTerminalModification = proteoform.NTerminalModification != null
                                            ? informationProvider.GetModification(proteoform.NTerminalModification)
                                            : null;
            var cTerminalModification = proteoform.CTerminalModification != null
                                            ? informationProvider.GetModification(proteoform.CTerminalModification)
                                            : null;
            return
                CreateFromResidues(residues, ionTypes, informationProvider, minimumFragmentSize, includeInternalFragments, nTerminalModification,
                    cTerminalModification);
        }

        public static TheoreticalFragmentation CreateFromResidues(IResidue[] residues, IEnumerable<IonType> ionTypes,
            ICoreInformationProvider coreInformationProvider, int minimumFragmentSize = 2, bool includeInternalFragments = true,
            IModification nTerminalModification = null, IModification cTerminalModification = null)
        {
            //use a lookup to reduce ultimate comparisons.

            if (residues.Length <= 1)
                return new TheoreticalFragmentation { TheoreticalChemicalFragments = new Collection<TheoreticalChemicalFragment>() };

            var formulas = residues.Select(x => x.GetChemicalFormula(coreInformationProvider)).ToArray();

            var length = residues.Length;

            var nTerminalFragments = new List<TheoreticalChemicalFragment>();
            var cTerminalFragments = new List<TheoreticalChemicalFragment>();
            var fragmentLookup = new Dictionary<IChemicalFormula, TheoreticalChemicalFragment>();

            // The running prefix and suffix start from the terminal modification's difference
            // formula, so every terminal fragment carries it and internal fragments never do.
            var nTerminalFragment = nTerminalModification == null ? ChemicalFormula.Empty() : ChemicalFormula.CreateFromFormula(nTerminalModification.DiffFormula, coreInformationProvider);
            var cTerminalFragment = cTerminalModification == null ? ChemicalFormula.Empty() : ChemicalFormula.CreateFromFormula(cTerminalModification.DiffFormula, coreInformationProvider); ;

            for (var i = 0; i < length; ++i)
            {
                // Prefix and suffix stop one residue short of the whole chain: with 5 residues the
                // largest are residues 0..3 and 1..4.
                if (i < length - 1)
                {
                    var nTerminalFragmentFormula = formulas[i];
                    nTerminalFragment = nTerminalFragment.Add(nTerminalFragmentFormula);

                    var cTerminalFragmentFormula = formulas[length - i - 1];
                    cTerminalFragment = cTerminalFragment.Add(cTerminalFragmentFormula);

                    // After step i each end holds i + 1 residues. With 5 residues and minimum 2,
                    // this yields half-open N-terminal ranges 0-2, 0-3, 0-4 and C-terminal ranges
                    // 3-5, 2-5, 1-5.
                    if (i + 1 >= minimumFragmentSize)
                    {
                        var theoreticalChemicalFragment = new TheoreticalChemicalFragment(nTerminalFragment);

                        theoreticalChemicalFragment.NamedFragments.Add(new TheoreticalNamedFragment(theoreticalChemicalFragment)
                        {
                            NTerminalCleavageSiteIndex = 0,
                            CTerminalCleavageSiteIndex = i+1
                        });

                        // Unshifted terminal fragments go to the side lists and not the lookup, so
                        // they never appear in the result. Each carries exactly one named
                        // fragment, which the ion-type pass relies on through Single.
                        nTerminalFragments.Add(theoreticalChemicalFragment);

                        var theoreticalChemicalFragment1 = new TheoreticalChemicalFragment(cTerminalFragment);

                        theoreticalChemicalFragment1.NamedFragments.Add(new TheoreticalNamedFragment(theoreticalChemicalFragment1)
                        {
                            NTerminalCleavageSiteIndex = length - i - 1,
                            CTerminalCleavageSiteIndex = length
                        });

                        cTerminalFragments.Add(theoreticalChemicalFragment1);
                    }
                }

                // Internal stretches start after the first residue, and because j stays below
                // length they end before the last, so neither terminal residue is included.
                if (i != 0 & includeInternalFragments)
                {
                    var accumulated = formulas[i];

                    for (var j = i + 1; j < length; ++j)
                    {
                        // Here accumulated covers residues i..j-1, so j - i is its residue count.
                        // For i=1 with 5 residues and minimum 2, j=3 and j=4 give I1-3 and I1-4,
                        // while j=2 is too short.
                        if (j - i >= minimumFragmentSize)
                        {
                            TheoreticalChemicalFragment theoreticalChemicalFragment;
                            // Keying by formula makes stretches with the same composition at
                            // different positions share one entry. This depends on the formula
                            // type's equality and hash code.
                            if (fragmentLookup.ContainsKey(accumulated))
                                theoreticalChemicalFragment = fragmentLookup[accumulated];
                            else
                            {
                                theoreticalChemicalFragment = new TheoreticalChemicalFragment(accumulated);
                                fragmentLookup.Add(accumulated, theoreticalChemicalFragment);
                            }

                            theoreticalChemicalFragment.NamedFragments.Add(new TheoreticalNamedFragment(theoreticalChemicalFragment)
                            {
                                NTerminalCleavageSiteIndex = i,
                                CTerminalCleavageSiteIndex = j,
                                
                            });
                        }

                        // The residue at j is added only after the check, which keeps accumulated
                        // in step with the range [i, j).
                        accumulated = accumulated.Add(formulas[j]);
                    }
                }
            }

            // Each ion type shifts only the fragments of its own terminus; an empty ionTypes
            // leaves only internal fragments in the result.
            foreach (var ionType in ionTypes)
            {
                var shiftFormula = ionType.GetTerminalShiftFormula(coreInformationProvider);
                var fragments = ionType.Terminus == Terminus.N ? nTerminalFragments : cTerminalFragments;
                foreach (var fragment in fragments)
                {
                    var chemicalFormula = fragment.ChemicalFormula.Add(shiftFormula);
                    TheoreticalChemicalFragment theoreticalChemicalFragment;
                    // A shifted ion whose formula equals an internal fragment or another ion joins
                    // that entry instead of creating a new one.
                    if (fragmentLookup.ContainsKey(chemicalFormula))
                        theoreticalChemicalFragment = fragmentLookup[chemicalFormula];
                    else
                    {
                        theoreticalChemicalFragment = new TheoreticalChemicalFragment(chemicalFormula);
                        fragmentLookup.Add(chemicalFormula, theoreticalChemicalFragment);
                    }

                    theoreticalChemicalFragment.NamedFragments.Add(new TheoreticalNamedFragment(theoreticalChemicalFragment)
                    {
                        IonType = ionType,
                        NTerminalCleavageSiteIndex = fragment.NamedFragments.Single().NTerminalCleavageSiteIndex,
                        CTerminalCleavageSiteIndex = fragment.NamedFragments.Single().CTerminalCleavageSiteIndex,
                    });
                }
            }

            return new TheoreticalFragmentation { TheoreticalChemicalFragments = fragmentLookup.Values };
        }

        #endregion

        #region Properties

        public ICollection<TheoreticalChemicalFragment> TheoreticalChemicalFragments { get; private set; }

        #endregion


        /// <summary>
        /// Output is empty unless startCharge is no greater than endCharge; kept ions satisfy
        /// minimumMz &lt;= FirstMz &lt; maximumMz.
        /// </summary>
        public ICollection<TheoreticalChargedIon> CreateSortedChargedIons(IIsotopicDistributionGenerator isotopicDistributionGenerator, int startCharge, int endCharge, double minimumMz, double maximumMz)
	    {
            var returnValue = new List<TheoreticalChargedIon>();


            foreach (var theoreticalFragment in TheoreticalChemicalFragments)
            {
                var isotopicDistribution = isotopicDistributionGenerator.GenerateIsotopicDistribution(theoreticalFragment.ChemicalFormula);

                for (var charge = startCharge; charge <= endCharge; ++charge)
                {
                    var chargedIsotopicDistribution = isotopicDistribution.CreateChargedDistribution(charge, true);

                    // Charges rise in order and m/z falls as charge rises, so once the first peak
                    // drops below minimumMz no higher charge can return to the window.
                    if (chargedIsotopicDistribution.FirstMz < minimumMz)
                        break;

                    // A first peak at or above maximumMz is skipped without stopping, since a
                    // higher charge may bring it into range.
                    if (chargedIsotopicDistribution.FirstMz < maximumMz)
                        returnValue.Add(new TheoreticalChargedIon
                        {
                            Ion = theoreticalFragment,
                            Charge = charge,
                            Mz = chargedIsotopicDistribution.FirstMz,
                            ChargedIsotopicDistribution = chargedIsotopicDistribution

                        });
                }
            }

            // List.Sort is unstable, so ions with equal first m/z come out in no guaranteed order.
            returnValue.Sort((x, y) => x.ChargedIsotopicDistribution.FirstMz.CompareTo(y.ChargedIsotopicDistribution.FirstMz));

            return returnValue;
	    } 
    }
}
