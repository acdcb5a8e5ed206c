/*
 * Converts between PUF experiment objects and the in-memory Target and FragmentCoverage model, in
 * both directions. On read, CreateExperiment first has CreateTarget build the Target and fill two
 * dictionaries that map PUF intact and fragment ids to NeutralMass objects. It then turns every
 * PUF hit into a FragmentCoverage whose precursor and matched fragments are resolved through those
 * dictionaries. On write, CreatePufExperiment emits the masses, and the analysis builders turn
 * coverages into hit lists with scores, ion counts, RESID sequences and per-residue format and
 * display strings from GetFormatDisplayStrings. CreateSearchParameters maps PUF search parameters
 * onto SearchParameters, filling defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TopDown.Interfaces;
using System.Linq;
using TopDown.Results;
using TopDown.Biochemistry;
using TopDown.Database;
using System.Text.RegularExpressions;
using TopDown.InstrumentData;
using TopDown.Database.MySql;
using TopDown.Tools;
using TopDown.Search;
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using TopDown.ResultReport;
using IIonType = TopDown.MassSpectrometry.IIonType;
using IModification = TopDown.Biochemistry.IModification;

namespace TopDown.IO
{
	/// <summary>
	/// Converter between the update message format based on the open ICR xml format, and our model.
	/// </summary>
	public class PufConverter
	{
		/// <summary>
		/// Create a target and set of fragment coverages from a PufExperiment.
		/// </summary>
		public TargetFragmentCoveragesPair CreateExperiment(PufExperiment pufExperiment, ICoreInformationProvider informationProvider,
			DataFile defaultDataFile = null, bool parseMatchingFragments = true, bool syncNeutralMassIds = false)
		{
			PufExperiment pe = pufExperiment;
			List<FragmentCoverage> tcs = new List<FragmentCoverage>();
			// An explicit defaultDataFile wins. Otherwise a DataFile is created from the
			// experiment's Source path, and when neither is present df stays null.
			DataFile df = null;
			if (defaultDataFile != null)
			{
				df = defaultDataFile;
			}
			else if (!string.IsNullOrEmpty(pufExperiment.Source))
			{
				df = DataFile.Create(null, pufExperiment.Source, null);
			}
			// CreateTarget fills both dictionaries, keyed by PUF id, so it must run before the
			// loops below, which look up hit-list IntactIds and match ids in them.
			Dictionary<int, NeutralMass> intactHash = new Dictionary<int, NeutralMass>();
			Dictionary<int, NeutralMass> fragHash = new Dictionary<int, NeutralMass>();
			Target t = this.CreateTarget(pufExperiment, df, intactHash, fragHash, parseMatchingFragments, syncNeutralMassIds);

			// Analyses without Results are skipped. Each hit of each hit list becomes its own
			// FragmentCoverage sharing the same Target, so two hit lists of three hits each yield
			// six coverages.
			foreach (PufAnalysis pa in pufExperiment.Analyses.Where(x => x.Results != null))
			{
				foreach (PufHitList phl in pa.Results.HitLists)
				{
					foreach (PufHit ph in phl.Hits)
					{
						FragmentCoverage topDownTargetCoverage = new FragmentCoverage(t)
						{
							Id = ph.Id
						};
						// The precursor is found by IntactId. Failing that, a lone intact is used
						// whatever the id. With no intacts at all (for example when IsNoHigh
						// skipped them), MatchingPrecursor stays unset. With several intacts and
						// no id match, the call throws.
						if (intactHash.ContainsKey(phl.IntactId))
						{
							topDownTargetCoverage.MatchingPrecursor = intactHash[phl.IntactId];
						}
						else if (intactHash.Count == 1)
						{
							topDownTargetCoverage.MatchingPrecursor = intactHash.Values.Single();
						}
						else if (intactHash.Count != 0)
						{
							throw new Exception(string.Format("Can't find precursor with ID {0}", phl.IntactId));
						}

						// process frag list
						if (ph.MatchingFragmentList != null)
						{
							// The terminal totals come from the summary counters only: N is B plus
							// C, C is Y plus Zdot. A and X counts are not added to either side.
							topDownTargetCoverage.NTerminalIons = ph.MatchingFragmentList.BIons + ph.MatchingFragmentList.CIons;
							topDownTargetCoverage.CTerminalIons = ph.MatchingFragmentList.YIons + ph.MatchingFragmentList.ZdotIons;

							// The same flag decided whether CreateTarget filled fragHash, so the
							// fragHash lookups below only run when the dictionary has been
							// populated.
							if (parseMatchingFragments)
							{
								foreach (PufMatchingFragment pmf in ph.MatchingFragmentList.MatchingFragments)
								{
									// A fragment name is one letter followed by a number, such as
									// "C12". The letter picks the ion type through GetIonType,
									// which throws for letters outside A, B, C, X, Y and Z. The
									// rest is parsed as IonNumber, and a non-numeric remainder
									// throws FormatException.
									MatchedTheoreticalFragment mtf = new MatchedTheoreticalFragment(pmf.Name,
										this.GetIonType(pmf.Name.Substring(0, 1), informationProvider))
									{
										TheoreticalMass = pmf.TheoreticalMass,
										IonNumber = Convert.ToInt32(pmf.Name.Substring(1))
									};
									// N-terminal ions record the fragment's last residue, so c12
									// gives index 11. C-terminal ions record the fragment's first
									// residue, so z5 on a 100-residue hit gives 95.
									// GetFormatDisplayStrings places its cleavage markers by the
									// same rule.
									if (mtf.IonType != null)
									{
										int ionNum = Convert.ToInt32(mtf.Name.Substring(1));
										if (mtf.IonType.Terminus == Terminus.N)
										{
											mtf.CleavageSiteIndex = ionNum - 1;
										}
										else if (mtf.IonType.Terminus == Terminus.C)
										{
											mtf.CleavageSiteIndex = ph.SequenceLength - ionNum;
										}
									}
									// Every match id must be a fragment id present in fragHash; an
									// unknown id throws KeyNotFoundException.
									foreach (PufMatch pm in pmf.Matches)
									{
										mtf.CreateAndAddMatch(InferredMassFromSummary.Create(fragHash[pm.Id]), pm.MassDifferenceDa, pm.MassDifferencePPM);
									}

									topDownTargetCoverage.AddMatchingTheoreticalFragments(new[] { mtf });
								}
							}
						}

						// A null parse result is allowed; CreateProteoformTree then uses the
						// accession "UNKNOWN" and the raw description.
						ProteinEntryResultInfo pi = Utility.ParseProteinDescription(ph.Description);
						Hit h = topDownTargetCoverage.CreateAndAddNewHit(this.CreateProteoformTree(ph, pi, informationProvider));
						// The hash is taken after all modifications are added.
						h.HashCode = ProteomicsUtility.CreateHashFromModifications(h.Proteoform.Proteoform.Modifications);
						h.MassDifferenceDaltons = ph.MassDifferenceDa;
						h.MassDifferencePpm = ph.MassDifferencePPM;
						// Only "p_score" is read back. "expected" and "mcluckey_score", which the
						// analysis builders write, are ignored. The invariant culture matches the
						// invariant "e2" formatting used when writing.
						foreach (PufNameValuePair score in ph.Scores)
						{
							if (score.Name == "p_score")
							{
								h.ProbabilityScore = Convert.ToDouble(score.Value, CultureInfo.InvariantCulture);
							}
						}
						// Lambda and parsimony scores are not read from the hit; every coverage
						// gets these fixed values.
						h.LambdaScore = 0;
						h.ParsimonyScore = 1;
						tcs.Add(topDownTargetCoverage);
					}
				}
			}
			return new TargetFragmentCoveragesPair(t, tcs);
		}

		/// <summary>
		/// Maps the first letter of a fragment name to an ion type. A, B and C are the N-terminal
		/// members of the AX, BY and CZ pairs, and X, Y and Z are the C-terminal members. The
		/// comparison is case-sensitive, so "b12" reaches the throw.
		/// </summary>
		private IIonType GetIonType(string shortName, ICoreInformationProvider informationProvider)
		{
			if (shortName.StartsWith("A"))
			{
				return informationProvider.GetIonType(IonPair.AX, Terminus.N);
			}
			if (shortName.StartsWith("X"))
			{
				return informationProvider.GetIonType(IonPair.AX, Terminus.C);
			}
			if (shortName.StartsWith("B"))
			{
				return informationProvider.GetIonType(IonPair.BY, Terminus.N);
			}
			if (shortName.StartsWith("Y"))
			{
				return informationProvider.GetIonType(IonPair.BY, Terminus.C);
			}
			if (shortName.StartsWith("C"))
			{
				return informationProvider.GetIonType(IonPair.CZ, Terminus.N);
			}
			if (shortName.StartsWith("Z"))
			{
				return informationProvider.GetIonType(IonPair.CZ, Terminus.C);
			}
			throw new Exception("Cannot find ion type.");
		}

		/// <summary>
		/// Builds the Target with one spectrum for intacts and one for fragments, each mass mapped
		/// with a charge-state observation. When syncNeutralMassIds is false every NeutralMass gets
		/// id 0, and the PUF id survives only as the dictionary key. On write, FillIntacts and
		/// FillFragments replace id 0 with a 1-based position.
		/// </summary>
		private Target CreateTarget(PufExperiment pe, DataFile dataFile, Dictionary<int, NeutralMass> intactHash,
			Dictionary<int, NeutralMass> fragHash, bool parseMatchingFragments, bool syncNeutralMassIds)
		{
			Target t = new Target
			{
				Comment = pe.Comment
			};

			// When IsNoHigh holds, no intacts are added and intactHash stays empty. A repeated
			// intact id makes Dictionary.Add throw ArgumentException.
			if (!this.IsNoHigh(pe))
			{
				Spectrum precursorSpec = new Spectrum(1);
				foreach (PufMassNode intact in pe.Intacts)
				{
					NeutralMass nm = new NeutralMass(syncNeutralMassIds ? intact.Id : 0, intact.MonoisotopicMass, intact.AverageMass, intact.Intensity);
					intactHash.Add(intact.Id, nm);

					ChargeStateObservation cso = nm.CreateAndAddChargeStateObservation(precursorSpec);
					t.CreateAndAddMapping(precursorSpec, nm, cso);
				}
			}
			// All fragments share this single spectrum, which carries the fragmentation method.
			// CreatePufExperiment later reads the method back from the first fragmentation
			// spectrum.
			Spectrum pairSpec = new Spectrum(2)
			{
				FragmentationMethodId = pe.FragmentationMethod
			};

			foreach (PufMassNode frag in pe.Fragments)
			{
				NeutralMass nm = new NeutralMass(syncNeutralMassIds ? frag.Id : 0, frag.MonoisotopicMass, frag.AverageMass, frag.Intensity);
				// Fragment ids are only recorded when matched fragments are parsed. Only in that
				// case does a repeated fragment id throw.
				if (parseMatchingFragments)
				{
					fragHash.Add(frag.Id, nm);
				}
				ChargeStateObservation cso = nm.CreateAndAddChargeStateObservation(pairSpec);
				t.CreateAndAddMapping(pairSpec, nm, cso);
			}
			return t;
		}

		/// <summary>
		/// True only when there is exactly one intact and both its monoisotopic and average masses
		/// equal 55555.55 under exact floating-point comparison.
		/// </summary>
		private bool IsNoHigh(PufExperiment pe)
		{
			return (pe.Intacts.Count == 1 && pe.Intacts.First().MonoisotopicMass == 55555.55 && pe.Intacts.First().AverageMass == 55555.55);
		}

		/// <summary>
		/// Builds a candidate proteoform from a PUF hit. The accession and description come from
		/// the parsed protein info, or else "UNKNOWN" and the hit's raw description.
		/// </summary>
		private ICandidateProteoform CreateProteoformTree(PufHit hit, ProteinEntryResultInfo proteinInfo, ICoreInformationProvider provider)
		{
			string accessionNumber;
			string description;
			if (proteinInfo != null)
			{
				accessionNumber = proteinInfo.Accession;
				description = proteinInfo.Description;
			}
			else
			{
				accessionNumber = "UNKNOWN";
				description = hit.Description;
			}
			// Removes every hyphen together with any digits after it, so "P12345-2" becomes
			// "P12345"; a bare hyphen is removed too.
			accessionNumber = Regex.Replace(accessionNumber, @"\-\d*", string.Empty);

			// The lazy group stops at the first semicolon, so "RecName: Full=Histone H4; AltName:
			// ..." becomes "Histone H4". Without a match the description is kept whole.
			Match m = Regex.Match(description, "RecName: Full=(.*?);");
			if (m.Success)
			{
				description = m.Groups[1].Value;
			}
			ProteinEntry pe = new ProteinEntry(accessionNumber, null, description);
			// The RESID string is split into a plain sequence and features. Each feature below
			// becomes a modification at its StartIndex, and the biological proteoform spans the
			// whole sequence, from 0 to Length-1.
			SequenceModificationInfo smi = Utility.ConvertResidToSequence(hit.MatchingSequence.Resid, provider);
			ProteinIsoform pi = new ProteinIsoform(accessionNumber, pe, null, smi.Sequence);

			ChemicalProteoform cp = new ChemicalProteoform(smi.Sequence) { Modifications = new List<IIndexedModificationIdentifier>() };
            foreach (ProteinFeature pf in smi.Features)
            {
                cp.AddModification(pf.StartIndex, pf);
            }
			return CandidateProteoform.Create(new ResultChemicalProteoform(cp, hit.TheoreticalMass, 0,
				new BiologicalProteoform(pi, cp, null, 0, smi.Sequence.Length - 1)), provider);
		}

		/// <summary>
		/// Writes a target back as a PufExperiment. Intacts are written only when the target has a
		/// precursor, and only the first fragmentation spectrum's masses are written as fragments.
		/// An analysis is added only when coverages are passed. With no dataFile, Source stays
		/// unset.
		/// </summary>
		public PufExperiment CreatePufExperiment(Target target, IExtendedInformationProvider informationProvider,
			MySqlStandardInformationProvider mySqlInformationProvider, DataFile dataFile = null, ICollection<FragmentCoverage> fragmentCoverages = null)
		{
			PufExperiment pe = new PufExperiment
			{
				Id = target.Id,
				Comment = target.Comment
			};

			if (dataFile != null)
			{
				pe.Source = dataFile.FilePath;
			}

			if (target.HasPrecursor())
			{
				FillIntacts(pe.Intacts, target.Precursors, target.Mz);
			}

			ISpectrumSummary pair = target.GetFragmentationSpectra().FirstOrDefault();
			// A target with no fragmentation spectrum, or whose first one has no method id, cannot
			// be written and throws.
			if (pair == null || string.IsNullOrEmpty(pair.FragmentationMethodId))
			{
				throw new Exception("Must have at least one fragment scan with a fragmentation method.");
			}
			pe.FragmentationMethod = pair.FragmentationMethodId;
			// The ion type string comes from the method: "CZ" for ECD and ETD, otherwise "BY".
			pe.IonType = GetIonType(pair.FragmentationMethodId);

			FillFragments(pe.Fragments, target.GetNeutralMassesForSpectrum(pair));

			if (fragmentCoverages != null)
			{
				PufAnalysis analysis = CreateAnalysis(fragmentCoverages, informationProvider, mySqlInformationProvider);
				pe.Analyses.Add(analysis);
			}
			return pe;
		}

		/// <summary>
		/// Maps a PufAnalysis onto SearchParameters. Missing entries fall back to defaults, and
		/// SingleOrDefault throws if a parameter name appears more than once.
		/// </summary>
		public SearchParameters CreateSearchParameters(PufAnalysis pufAnalysis)
		{
			SearchParameters parameters = new SearchParameters();
			if (pufAnalysis.Type == "biomarker")
			{
				parameters.Biomarker = true;
			}
			PufSearchParameter neuroPeptide = pufAnalysis.SearchParameters.SingleOrDefault(s => s.Name == "neuro_peptide");
			// A missing neuro_peptide means true. Convert.ToBoolean accepts "true" and "false" in
			// any case and throws FormatException on values such as "1".
			parameters.BiomarkerIncludePtms = (neuroPeptide == null || Convert.ToBoolean(neuroPeptide.Value));
			PufSearchParameter intactTol = pufAnalysis.SearchParameters.SingleOrDefault(s => s.Name == "intact_tolerance");
			// intact_tolerance feeds BiomarkerTolerance only for type "biomarker" and
			// PrecursorWindowTolerance only for type "absolute_mass". Otherwise the defaults are
			// 10 ppm and 100 Da. A unit attribute of "Da" selects Da and any other value selects
			// ppm. For example, type "absolute_mass" with value "2.5" and unit "Da" gives a 2.5 Da
			// window and a 10 ppm biomarker tolerance.
			parameters.BiomarkerTolerance = ((intactTol == null || pufAnalysis.Type != "biomarker") ? Tolerance.Create(10, MassUnit.ppm) : Tolerance.Create(Convert.ToDouble(intactTol.Value, CultureInfo.InvariantCulture), intactTol.Attributes.Single(a => a.Name == "unit").Value == "Da" ? MassUnit.Da : MassUnit.ppm));
			parameters.PrecursorWindowTolerance = intactTol == null || pufAnalysis.Type != "absolute_mass" ? Tolerance.Create(100, MassUnit.Da) : Tolerance.Create(Convert.ToDouble(intactTol.Value, CultureInfo.InvariantCulture), intactTol.Attributes.Single(a => a.Name == "unit").Value == "Da" ? MassUnit.Da : MassUnit.ppm);

			PufSearchParameter hasDeltaM = pufAnalysis.SearchParameters.SingleOrDefault(s => s.Name == "delta_m");
			parameters.DeltaM = (hasDeltaM == null || Convert.ToBoolean(hasDeltaM.Value));
			PufSearchParameter fragmentTol = pufAnalysis.SearchParameters.SingleOrDefault(s => s.Name == "fragment_tolerance");
			// The unit attribute must occur exactly once whenever the parameter is present, or
			// Single throws.
			parameters.FragmentTolerance = (fragmentTol == null) ? Tolerance.Create(10, MassUnit.ppm) : Tolerance.Create(Convert.ToDouble(fragmentTol.Value, CultureInfo.InvariantCulture), fragmentTol.Attributes.Single(a => a.Name == "unit").Value == "Da" ? MassUnit.Da : MassUnit.ppm);
			var hitCriteria = pufAnalysis.HitCriteria;
			// Missing hit criteria, or a Max of 0, give 10 hits per target.
			parameters.MaxHitsPerTarget = hitCriteria == null || hitCriteria.Max == 0 ? 10 : hitCriteria.Max;
			// These limits are fixed and do not depend on the analysis.
			parameters.MaxPScoreAllowed = double.PositiveInfinity;
			parameters.MaximumFragmentIsotopeOffsets = 0;
			parameters.MaximumPTMsPerIsoform = 13;

			if (hitCriteria != null)
			{
				// MinimumMatchingFragments is set only when minimum_matches_num is present;
				// otherwise it keeps the value SearchParameters starts with.
				PufSearchParameter minMatching = hitCriteria.SingleOrDefault(x => x.Name == "minimum_matches_num");
				if (minMatching != null)
				{
					parameters.MinimumMatchingFragments = Convert.ToInt32(minMatching.Value);
				}
			}
			// Decoy search is always off, and no PSI-MOD list is used.
			parameters.RunDecoySearch = false;
			parameters.PsiModListType = ListType.None;
			parameters.PsiModListIds = null;
			return parameters;
		}

		/// <summary>
		/// Builds one hit list under the given intact id. The caller-owned legend set accumulates
		/// PTM groups across calls.
		/// </summary>
		public PufHitList CreatePufHitList(IEnumerable<FragmentCoverage> hits, IExtendedInformationProvider informationProvider, 
			MySqlStandardInformationProvider mySqlInformationProvider, int intactId, StringBuilder sb, HashSet<PtmGroup> legend)
		{
			PufHitList hitList = new PufHitList();
			hitList.IntactId = intactId;
			Dictionary<int, string> colorMap = new Dictionary<int, string>();
            
			Dictionary<INeutralMassSummary, int> intactIds = new Dictionary<INeutralMassSummary, int>();
			Dictionary<INeutralMassSummary, int> organIds = new Dictionary<INeutralMassSummary, int>();
			PufAnalysis pufAnalysis = new PufAnalysis();
			pufAnalysis.Results = new PufResults();
			int index = 0;
			foreach (FragmentCoverage fc in hits)
			{
				foreach (Hit h in fc.Hits)
				{
					// The index advances once per hit examined and once more per hit kept, so two
					// kept hits get ids 1 and 3.
					index += 1;
					IResultChemicalProteoform cp = h.Proteoform.Proteoform;
					IProteinIsoformSummary pi = cp.BiologicalProteoform.Isoform;
					string description = pi.ProteinEntry.Description;
					// Carriage returns and line feeds in the protein entry's Description are
					// replaced with spaces before it is copied into the hit.
					if (description.Contains('\r'))
					{
						description = description.Replace('\r', ' ');
					}
					if (description.Contains('\n'))
					{
						description = description.Replace('\n', ' ');
					}
					PufHit ph = new PufHit
					{
						Id = index,
						Description = description,
						MassDifferenceDa = h.MassDifferenceDaltons,
						MassDifferencePPM = h.MassDifferencePpm,
						SequenceLength = cp.Sequence.Length,
						TheoreticalMass = cp.GetMass(MassType.Monoisotopic)
					};
					// Pulls optional numeric ids from the isoform description. "GeneId: 123,"
					// yields 123, and the trailing comma is required. A value too large for an int
					// throws OverflowException.
					if (!String.IsNullOrEmpty(pi.Description))
					{
						Match geneIdMatch = Regex.Match(pi.Description, @"GeneId: (\d+),");
						if (geneIdMatch.Success)
						{
							ph.MatchingGeneId = Convert.ToInt32(geneIdMatch.Groups[1].Value);
						}
						geneIdMatch = Regex.Match(pi.Description, @"ProteinFormId: (\d+),");
						if (geneIdMatch.Success)
						{
							ph.ProteinForm = Convert.ToInt32(geneIdMatch.Groups[1].Value);
						}
					}
					// "e2" gives two decimals and a three-digit exponent, so 0.0001234 becomes
					// "1.23e-004". The decimal separator is always a dot.
					ph.Scores.Add(new PufNameValuePair("p_score", h.ProbabilityScore.ToString("e2", CultureInfo.InvariantCulture)));
					ph.Scores.Add(new PufNameValuePair("expected", h.ExpectedValueScore.ToString("e2", CultureInfo.InvariantCulture)));
					// mcluckey_score is always written as "0.0".
					ph.Scores.Add(new PufNameValuePair("mcluckey_score", "0.0"));

					// Every matched fragment of the coverage is attached to every hit of that
					// coverage, so hits sharing a coverage carry identical fragment lists and
					// counts.
					foreach (MatchedTheoreticalFragment mf in fc.MatchingFragments)
					{
						PufMatchingFragment pmf = new PufMatchingFragment
						{
							Name = mf.Name,
							TheoreticalMass = mf.TheoreticalMass
						};
						ph.MatchingFragmentList.Total += 1;
						// Total counts every fragment, and each pair and terminus bumps its own
						// counter. Any other pair or terminus value adds to Total only.
						switch (mf.IonType.IonPair)
						{
							case IonPair.AX:
								{
									if (mf.IonType.Terminus == Terminus.N)
									{
										ph.MatchingFragmentList.AIons += 1;
										break;
									}
									else if (mf.IonType.Terminus == Terminus.C)
									{
										ph.MatchingFragmentList.XIons += 1;
										break;
									}
									break;
								}
							case IonPair.BY:
								{
									if (mf.IonType.Terminus == Terminus.N)
									{
										ph.MatchingFragmentList.BIons += 1;
										break;
									}
									else if (mf.IonType.Terminus == Terminus.C)
									{
										ph.MatchingFragmentList.YIons += 1;
										break;
									}
									break;
								}
							case IonPair.CZ:
								{
									if (mf.IonType.Terminus == Terminus.N)
									{
										ph.MatchingFragmentList.CIons += 1;
										break;
									}
									else if (mf.IonType.Terminus == Terminus.C)
									{
										ph.MatchingFragmentList.ZdotIons += 1;
										break;
									}
									break;
								}
						}
						foreach (ObservedIonMatch oim in mf.Matches)
						{
							// The match id is the Id of the fragment's neutral mass, which
							// CreateExperiment resolves through fragHash on the way back.
							PufMatch m = new PufMatch()
							{
								Id = InferredMassFromSummary.GetSummary(oim.MatchingFragment).Id,
								IsDeltaM = oim.IsDeltaM(),
								MassDifferenceDa=oim.MassDifferenceDaltons,
								MassDifferencePPM = oim.MassDifferencePpm
							};
							pmf.Matches.Add(m);
						}
						ph.MatchingFragmentList.MatchingFragments.Add(pmf);
					}

					// colorMap is keyed by RESID modification id and read by
					// GetFormatDisplayStrings. Modifications with no RESID equivalent get no color
					// and no legend entry.
					List<IIndexedModificationIdentifier> mods = (cp.Modifications ?? new List<IIndexedModificationIdentifier>()).ToList();
					if (mods.Count > 0)
					{
						foreach (IIndexedModificationIdentifier mod in mods)
						{
							IModification im = informationProvider.GetEquivalentModification(mod.ModificationSetId, mod.ModificationId, "RESID");
							if (im != null)
							{
								PtmGroup pg = mySqlInformationProvider.GetPtmGroupForResid(im.ModificationId);
								colorMap[im.ModificationId] = pg.Color;
								legend.Add(pg);
							}
						}
					}
					ph.MatchingSequence.Resid = CreateResidString(cp, informationProvider);
					PufSequence ps = GetFormatDisplayStrings(ph.MatchingSequence.Resid,
						ph.MatchingFragmentList.MatchingFragments.Select(x => x.Name), colorMap);
					ph.MatchingSequence.Format = ps.Format;
					ph.MatchingSequence.Display = ps.Display;
					// Hits with no matching fragments are left out of the list.
					if (ph.MatchingFragmentList.MatchingFragments.Count > 0)
					{
						hitList.Hits.Add(ph);

						index += 1;
					}
				}
			}
			return hitList;
		}

		/// <summary>
		/// Returns an analysis with empty results whose legend holds only the cysteine group,
		/// giving the string "Cysteine|fc1:". Each entry is written as Name|Color followed by a
		/// colon.
		/// </summary>
		public PufAnalysis CreateAbsoluteMassPufAnalysis()
		{
			HashSet<PtmGroup> legend = new HashSet<PtmGroup>();
			legend.Add(new PtmGroup("Cysteine", "fc1"));
			Dictionary<int, string> colorMap = new Dictionary<int, string>();
			PufAnalysis pufAnalysis = new PufAnalysis();
			pufAnalysis.Results = new PufResults();
			StringBuilder sb = new StringBuilder();
			foreach (PtmGroup ptmGroup in legend)
			{
				sb.Append(String.Format("{0}|{1}:", ptmGroup.Name, ptmGroup.Color));
			}
			pufAnalysis.Results.Legend = sb.ToString();
			return pufAnalysis;
		}

		/// <summary>
		/// Groups coverages by MatchingPrecursor. Each precursor gets one hit list, and its
		/// IntactId is its 1-based position, so HitLists[intactId-1] finds it. Every coverage needs
		/// a non-null MatchingPrecursor, since Dictionary rejects null keys.
		/// </summary>
		public PufAnalysis CreateCombinedAnalysis(IEnumerable<FragmentCoverage> hits, IExtendedInformationProvider informationProvider, MySqlStandardInformationProvider mySqlInformationProvider)
		{
			HashSet<PtmGroup> legend = new HashSet<PtmGroup> { new PtmGroup("Cysteine", "fc1")};
			Dictionary<int, string> colorMap = new Dictionary<int, string>();
            
			Dictionary<INeutralMassSummary, int> intactIds = new Dictionary<INeutralMassSummary, int>();
			Dictionary<INeutralMassSummary, int> organIds = new Dictionary<INeutralMassSummary, int>();
			PufAnalysis pufAnalysis = new PufAnalysis();
			pufAnalysis.Results = new PufResults();
			int userDefDecoyId = 0;
			int index = 0;
			foreach(FragmentCoverage fc in hits)
			{
				int intactId = 0;
				int innerIndex = 0;
				// A precursor seen for the first time gets the next intact id and a new hit list,
				// appended in order. organIds holds the next hit id for each precursor.
				if (!intactIds.ContainsKey(fc.MatchingPrecursor))
				{
					index += 1;
					userDefDecoyId += 1;
					intactId = index;
					innerIndex = 1;

					intactIds.Add(fc.MatchingPrecursor, index);
					organIds.Add(fc.MatchingPrecursor, 1);
					PufHitList tmpHitList = new PufHitList();
					tmpHitList.IntactId =index;
					pufAnalysis.Results.HitLists.Add(tmpHitList);
				}
				else
				{
					intactId = intactIds[fc.MatchingPrecursor];
					innerIndex = organIds[fc.MatchingPrecursor];
				}
				foreach (Hit h in fc.Hits)
				{
					IResultChemicalProteoform cp = h.Proteoform.Proteoform;
					IProteinIsoformSummary pi = cp.BiologicalProteoform.Isoform;
					string description = pi.ProteinEntry.Description;
					if (description.Contains('\r'))
					{
						description = description.Replace('\r', ' ');
					}
					if (description.Contains('\n'))
					{
						description = description.Replace('\n', ' ');
					}
					// Hit ids continue across coverages that share a precursor. If coverage A with
					// two hits is followed by coverage B on the same precursor, B's first hit gets
					// id 3. Ids are used up even by hits that are later dropped.
					PufHit ph = new PufHit
					{
						Id = innerIndex++,
						Description = description,
						MassDifferenceDa = h.MassDifferenceDaltons,
						MassDifferencePPM = h.MassDifferencePpm,
						SequenceLength = cp.Sequence.Length,
						TheoreticalMass = cp.GetMass(MassType.Monoisotopic)
					};
					if (!String.IsNullOrEmpty(pi.Description))
					{
						Match geneIdMatch = Regex.Match(pi.Description, @"GeneId: (\d+),");
						if (geneIdMatch.Success)
						{
							ph.MatchingGeneId = Convert.ToInt32(geneIdMatch.Groups[1].Value);
						}
						geneIdMatch = Regex.Match(pi.Description, @"ProteinFormId: (\d+),");
						if (geneIdMatch.Success)
						{
							ph.ProteinForm = Convert.ToInt32(geneIdMatch.Groups[1].Value);
						}
					}
					ph.Scores.Add(new PufNameValuePair("p_score", h.ProbabilityScore.ToString("e2", CultureInfo.InvariantCulture)));
					ph.Scores.Add(new PufNameValuePair("expected", h.ExpectedValueScore.ToString("e2", CultureInfo.InvariantCulture)));
					ph.Scores.Add(new PufNameValuePair("mcluckey_score", "0.0"));

					foreach (MatchedTheoreticalFragment mf in fc.MatchingFragments)
					{
						PufMatchingFragment pmf = new PufMatchingFragment
						{
							Name = mf.Name,
							TheoreticalMass = mf.TheoreticalMass
						};
						ph.MatchingFragmentList.Total += 1;
						switch (mf.IonType.IonPair)
						{
							case IonPair.AX:
								{
									if (mf.IonType.Terminus == Terminus.N)
									{
										ph.MatchingFragmentList.AIons += 1;
										break;
									}
									else if (mf.IonType.Terminus == Terminus.C)
									{
										ph.MatchingFragmentList.XIons += 1;
										break;
									}
									break;
								}
							case IonPair.BY:
								{
									if (mf.IonType.Terminus == Terminus.N)
									{
										ph.MatchingFragmentList.BIons += 1;
										break;
									}
									else if (mf.IonType.Terminus == Terminus.C)
									{
										ph.MatchingFragmentList.YIons += 1;
										break;
									}
									break;
								}
							case IonPair.CZ:
								{
									if (mf.IonType.Terminus == Terminus.N)
									{
										ph.MatchingFragmentList.CIons += 1;
										break;
									}
									else if (mf.IonType.Terminus == Terminus.C)
									{
										ph.MatchingFragmentList.ZdotIons += 1;
										break;
									}
									break;
								}
						}
						foreach (ObservedIonMatch oim in mf.Matches)
						{
							PufMatch m = new PufMatch { 
								Id = InferredMassFromSummary.GetSummary(oim.MatchingFragment).Id, 
								IsDeltaM = oim.IsDeltaM(),
								MassDifferenceDa=oim.MassDifferenceDaltons,
								MassDifferencePPM = oim.MassDifferencePpm
							};
							pmf.Matches.Add(m);
						}
						ph.MatchingFragmentList.MatchingFragments.Add(pmf);
					}

					List<IIndexedModificationIdentifier> mods = (cp.Modifications ?? new List<IIndexedModificationIdentifier>()).ToList();
					if (mods.Count > 0)
					{
						foreach (IIndexedModificationIdentifier mod in mods)
						{
							IModification im = informationProvider.GetEquivalentModification(mod.ModificationSetId, mod.ModificationId, "RESID");
							if (im != null)
							{
								PtmGroup pg = mySqlInformationProvider.GetPtmGroupForResid(im.ModificationId);
								colorMap[im.ModificationId] = pg.Color;
								legend.Add(pg);
							}
						}
					}
					ph.MatchingSequence.Resid = CreateResidString(cp, informationProvider);
					PufSequence ps = GetFormatDisplayStrings(ph.MatchingSequence.Resid,
						ph.MatchingFragmentList.MatchingFragments.Select(x => x.Name), colorMap);
					ph.MatchingSequence.Format = ps.Format;
					ph.MatchingSequence.Display = ps.Display;
					if (ph.MatchingFragmentList.MatchingFragments.Count > 0)
					{
						pufAnalysis.Results.HitLists[intactId-1].Hits.Add(ph);
					}
				}
				// Saves the advanced counter so the next coverage for this precursor continues
				// numbering from here.
				organIds[fc.MatchingPrecursor] = innerIndex;
			}
			// The legend lists every PTM group gathered from all hits, starting with the cysteine
			// group.
			StringBuilder sb = new StringBuilder();
			foreach(PtmGroup ptmGroup in legend)
			{
				sb.Append(String.Format("{0}|{1}:", ptmGroup.Name, ptmGroup.Color));
			}
			pufAnalysis.Results.Legend = sb.ToString();
			return pufAnalysis;
		}

		/// <summary>
		/// Builds the analysis that CreatePufExperiment attaches. It groups coverages into one hit
		/// list per precursor in the same way as CreateCombinedAnalysis, with the same id numbering
		/// and legend string.
		/// </summary>
		private PufAnalysis CreateAnalysis(IEnumerable<FragmentCoverage> hits, IExtendedInformationProvider informationProvider, MySqlStandardInformationProvider mySqlInformationProvider)
		{
			HashSet<PtmGroup> legend = new HashSet<PtmGroup> { new PtmGroup("Cysteine", "fc1") };
			Dictionary<int, string> colorMap = new Dictionary<int, string>();

			Dictionary<INeutralMassSummary, int> intactIds = new Dictionary<INeutralMassSummary, int>();
			Dictionary<INeutralMassSummary, int> organIds = new Dictionary<INeutralMassSummary, int>();
			PufAnalysis pufAnalysis = new PufAnalysis();
			pufAnalysis.Results = new PufResults();
			int userDefDecoyId = 0;
			int index = 0;
			foreach (FragmentCoverage fc in hits)
			{
				int intactId = 0;
				int innerIndex = 0;
				if (!intactIds.ContainsKey(fc.MatchingPrecursor))
				{
					index += 1;
					userDefDecoyId += 1;
					intactId = index;
					innerIndex = 1;

					intactIds.Add(fc.MatchingPrecursor, index);
					organIds.Add(fc.MatchingPrecursor, 1);
					PufHitList tmpHitList = new PufHitList();
					tmpHitList.IntactId = index;
					pufAnalysis.Results.HitLists.Add(tmpHitList);
				}
				else
				{
					intactId = intactIds[fc.MatchingPrecursor];
					innerIndex = organIds[fc.MatchingPrecursor];
				}
				foreach (Hit h in fc.Hits)
				{
					IResultChemicalProteoform cp = h.Proteoform.Proteoform;
					IProteinIsoformSummary pi = cp.BiologicalProteoform.Isoform;
					string description = pi.ProteinEntry.Description;
					if (description.Contains('\r'))
					{
						description = description.Replace('\r', ' ');
					}
					if (description.Contains('\n'))
					{
						description = description.Replace('\n', ' ');
					}
					PufHit ph = new PufHit
					{
						Id = innerIndex++,
						Description = description,
						MassDifferenceDa = h.MassDifferenceDaltons,
						MassDifferencePPM = h.MassDifferencePpm,
						SequenceLength = cp.Sequence.Length,
						TheoreticalMass = cp.GetMass(MassType.Monoisotopic)
					};
					if (!String.IsNullOrEmpty(pi.Description))
					{
						Match geneIdMatch = Regex.Match(pi.Description, @"GeneId: (\d+),");
						if (geneIdMatch.Success)
						{
							ph.MatchingGeneId = Convert.ToInt32(geneIdMatch.Groups[1].Value);
						}
						geneIdMatch = Regex.Match(pi.Description, @"ProteinFormId: (\d+),");
						if (geneIdMatch.Success)
						{
							ph.ProteinForm = Convert.ToInt32(geneIdMatch.Groups[1].Value);
						}
					}
					ph.Scores.Add(new PufNameValuePair("p_score", h.ProbabilityScore.ToString("e2", CultureInfo.InvariantCulture)));
					ph.Scores.Add(new PufNameValuePair("expected", h.ExpectedValueScore.ToString("e2", CultureInfo.InvariantCulture)));
					ph.Scores.Add(new PufNameValuePair("mcluckey_score", "0.0"));

					foreach (MatchedTheoreticalFragment mf in fc.MatchingFragments)
					{
						PufMatchingFragment pmf = new PufMatchingFragment
						{
							Name = mf.Name,
							TheoreticalMass = mf.TheoreticalMass
						};
						ph.MatchingFragmentList.Total += 1;
						switch (mf.IonType.IonPair)
						{
							case IonPair.AX:
								{
									if (mf.IonType.Terminus == Terminus.N)
									{
										ph.MatchingFragmentList.AIons += 1;
										break;
									}
									else if (mf.IonType.Terminus == Terminus.C)
									{
										ph.MatchingFragmentList.XIons += 1;
										break;
									}
									break;
								}
							case IonPair.BY:
								{
									if (mf.IonType.Terminus == Terminus.N)
									{
										ph.MatchingFragmentList.BIons += 1;
										break;
									}
									else if (mf.IonType.Terminus == Terminus.C)
									{
										ph.MatchingFragmentList.YIons += 1;
										break;
									}
									break;
								}
							case IonPair.CZ:
								{
									if (mf.IonType.Terminus == Terminus.N)
									{
										ph.MatchingFragmentList.CIons += 1;
										break;
									}
									else if (mf.IonType.Terminus == Terminus.C)
									{
										ph.MatchingFragmentList.ZdotIons += 1;
										break;
									}
									break;
								}
						}
						foreach (ObservedIonMatch oim in mf.Matches)
						{
							PufMatch m = new PufMatch
							{
								Id = InferredMassFromSummary.GetSummary(oim.MatchingFragment).Id,
								IsDeltaM = oim.IsDeltaM(),
								MassDifferenceDa = oim.MassDifferenceDaltons,
								MassDifferencePPM = oim.MassDifferencePpm
							};
							pmf.Matches.Add(m);
						}
						ph.MatchingFragmentList.MatchingFragments.Add(pmf);
					}

					List<IIndexedModificationIdentifier> mods = (cp.Modifications ?? new List<IIndexedModificationIdentifier>()).ToList();
					if (mods.Count > 0)
					{
						foreach (IIndexedModificationIdentifier mod in mods)
						{
							IModification im = informationProvider.GetEquivalentModification(mod.ModificationSetId, mod.ModificationId, "RESID");
							if (im != null)
							{
								PtmGroup pg = mySqlInformationProvider.GetPtmGroupForResid(im.ModificationId);
								colorMap[im.ModificationId] = pg.Color;
								legend.Add(pg);
							}
						}
					}
					ph.MatchingSequence.Resid = CreateResidString(cp, informationProvider);
					PufSequence ps = GetFormatDisplayStrings(ph.MatchingSequence.Resid,
						ph.MatchingFragmentList.MatchingFragments.Select(x => x.Name), colorMap);
					ph.MatchingSequence.Format = ps.Format;
					ph.MatchingSequence.Display = ps.Display;
					if (ph.MatchingFragmentList.MatchingFragments.Count > 0)
					{
						// intactId is the hit list's 1-based position, which holds because hit
						// lists are only ever appended as new precursors appear.
						pufAnalysis.Results.HitLists[intactId - 1].Hits.Add(ph);
					}
				}
				organIds[fc.MatchingPrecursor] = innerIndex;
			}
			StringBuilder sb = new StringBuilder();
			foreach (PtmGroup ptmGroup in legend)
			{
				sb.Append(String.Format("{0}|{1}:", ptmGroup.Name, ptmGroup.Color));
			}
			pufAnalysis.Results.Legend = sb.ToString();
			return pufAnalysis;
		}

		/// <summary>
		/// Writes one intact node per neutral mass. A mass with id 0 takes its 1-based position
		/// instead, so ids 0, 7, 0 become 1, 7, 3. The loop casts each item to NeutralMass, so
		/// another implementation throws InvalidCastException.
		/// </summary>
		private void FillIntacts(ICollection<PufMassNode> collection, IEnumerable<INeutralMassSummary> neutralMasses, double targetMz)
		{
			int index = 1;
			foreach (NeutralMass nm in neutralMasses)
			{
				PufMassNode node = PufMassNode.CreateIntactFromNeutralMass(nm, targetMz);
				node.Id = nm.Id == 0 ? index : nm.Id;
				collection.Add(node);
				++index;
			}
		}

		/// <summary>
		/// Uses the same id rule as FillIntacts: nonzero ids are kept and id 0 becomes the 1-based
		/// position.
		/// </summary>
		private void FillFragments(ICollection<PufMassNode> collection, IEnumerable<INeutralMassSummary> neutralMasses)
		{
			int index = 1;
			foreach (NeutralMass nm in neutralMasses)
			{
				PufMassNode node = PufMassNode.CreateFragmentFromNeutralMass(nm);
				node.Id = nm.Id == 0 ? index : nm.Id;
				collection.Add(node);
				++index;
			}
		}

		/// <summary>
		/// Case-sensitive exact match; "etd" falls through to "BY".
		/// </summary>
		private string GetIonType(string fragmentationMethodId)
		{
			if (fragmentationMethodId == "ECD" || fragmentationMethodId == "ETD")
			{
				return "CZ";
			}
			else
			{
				return "BY";
			}
		}

		/// <summary>
		/// Create a RESID string from a ChemicalProteoform object.
		/// </summary>
		public static string CreateResidString(IChemicalProteoform proteoform, IExtendedInformationProvider informationProvider)
		{
			// Puts "(id)" before each modified residue, so "ACK" with RESID id 37 at index 2
			// becomes "AC(37)K". Modifications without a RESID equivalent are dropped. Indices
			// beyond the sequence are never emitted. Two modifications at one index make
			// ToDictionary throw.
			string seq = proteoform.Sequence;
			Dictionary<int, IIndexedModificationIdentifier> mods =
				(proteoform.Modifications ?? new List<IIndexedModificationIdentifier>()).ToDictionary(x => x.Index);
			if (mods.Count == 0)
			{
				return seq;
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < seq.Length; ++i)
			{
				if (mods.ContainsKey(i))
				{
					IModification desired = informationProvider.GetEquivalentModification(mods[i].ModificationSetId,
						mods[i].ModificationId, "RESID");
					if (desired != null)
					{
						sb.Append(String.Format("({0})", desired.ModificationId));
					}
				}
				sb.Append(seq[i]);
			}
			return sb.ToString();
		}

		public static string CreateResidStringAssumingResidModifications(IChemicalProteoform proteoform)
		{
			return CreateResidStringAssumingResidModifications(proteoform.Sequence, proteoform.Modifications ?? new List<IIndexedModificationIdentifier>());
		}

		/// <summary>
		/// Does the same as CreateResidString but with no provider lookup: every modification must
		/// already be in the "RESID" set, or the method throws.
		/// </summary>
		public static string CreateResidStringAssumingResidModifications(string seq, ICollection<IIndexedModificationIdentifier> mods)
		{
			Dictionary<int, IIndexedModificationIdentifier> modDict =
				mods.ToDictionary(x => x.Index);
			if (modDict.Count == 0)
			{
				return seq;
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < seq.Length; ++i)
			{
				if (modDict.ContainsKey(i))
				{
					IIndexedModificationIdentifier desired =
						modDict[i];
					if (desired.ModificationSetId != "RESID")
					{
						throw new Exception("Not a RESID Modification.");
					}
					sb.Append(String.Format("({0})", desired.ModificationId));
				}
				sb.Append(seq[i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// A bitmask per residue recording which cleavages fall there. A shares the B bit and X
		/// shares the Y bit.
		/// </summary>
		[Flags]
		enum MatchingFragmentFlags
		{
			B = 1,
			C = 2,
			Y = 4,
			Z = 8
		}

		/// <summary>
		/// Produces the PUF format and display strings. Format is the residue, optionally preceded
		/// by "~" and a "(id)" or "[mass]" tag, and optionally followed by "|". Display is "0", a
		/// C-side marker, a color, the residue and an N-side marker, which is seven characters when
		/// the color has three.
		/// </summary>
		public static PufSequence GetFormatDisplayStrings(string resid, IEnumerable<string> fragmentNames, Dictionary<int, string> colorMap)
		{
			SequenceModificationInfo smi = Utility.ConvertResidToSequence(resid);
			int seqLen = smi.Sequence.Length;
			MatchingFragmentFlags[] fragFlags = new MatchingFragmentFlags[seqLen];
			foreach (String name in fragmentNames)
			{
				// The lazy prefix takes the ion letters and the digits give the number, so "B12"
				// gives "B" and 12. A number of 0, or one beyond the sequence, indexes outside
				// fragFlags and throws.
				Match ionMatch = Regex.Match(name, @"(.+?)(\d+)");
				if (ionMatch.Success)
				{
					String ionName = ionMatch.Groups[1].Value;
					int ionNum = Convert.ToInt32(ionMatch.Groups[2].Value);
					if (ionName.StartsWith("A") || ionName.StartsWith("B"))
					{
						fragFlags[ionNum - 1] |= MatchingFragmentFlags.B;
					}
					if (ionName.StartsWith("C"))
					{
						fragFlags[ionNum - 1] |= MatchingFragmentFlags.C;
					}
					if (ionName.StartsWith("X") || ionName.StartsWith("Y"))
					{
						fragFlags[seqLen - ionNum] |= MatchingFragmentFlags.Y;
					}
					if (ionName.StartsWith("Z"))
					{
						fragFlags[seqLen - ionNum] |= MatchingFragmentFlags.Z;
					}
				}
			}

			StringBuilder format = new StringBuilder();
			StringBuilder display = new StringBuilder();
			Dictionary<int, ProteinFeature> features = smi.Features.ToDictionary(x => x.StartIndex);
			Dictionary<int, CustomMassIndexPair> masses = smi.CustomModificationIndexes.ToDictionary(x => x.Index);
			for (int i = 0; i < seqLen; ++i)
			{
				display.Append("0");
				// C-terminal marks go before the residue: "$" for Z only, "^" for Y only, ":" for
				// both, and "@" for none. For example, "ACK" with fragments B1 and Y1 gives format
				// "A|C~K" and display "0@000A%0@fc1C!0^000K!".
				if ((fragFlags[i] & MatchingFragmentFlags.Y) == MatchingFragmentFlags.Y || (fragFlags[i] & MatchingFragmentFlags.Z) == MatchingFragmentFlags.Z)
				{
					format.Append("~");
					if ((fragFlags[i] & MatchingFragmentFlags.Y) == 0)
					{
						display.Append("$");
					}
					else if ((fragFlags[i] & MatchingFragmentFlags.Z) == 0)
					{
						display.Append("^");
					}
					else
					{
						display.Append(":");
					}
				}
				else
				{
					display.Append("@");
				}

				char c = smi.Sequence[i];
				//at this location, check for resid mod or custom mod.
				if (features.ContainsKey(i) && colorMap != null)
				{
					format.Append(String.Format("({0})", features[i].ModificationId));
					display.Append(colorMap[features[i].ModificationId]);
				}
				else if (masses.ContainsKey(i))
				{
					// Custom masses are written with the invariant culture and colored "f84". An
					// unmodified cysteine gets "fc1", matching the cysteine legend entry, and
					// every other residue gets "000".
					format.Append(String.Format(CultureInfo.InvariantCulture, "[{0}]", masses[i].Mass));
					display.Append("f84");
				}
				else if (c == 'C')
				{
					display.Append("fc1");
				}
				else
				{
					display.Append("000");
				}
				format.Append(c);
				display.Append(c);
				// N-terminal marks go after the residue: "%" for B only, "#" for C only, ";" for
				// both, and "!" for none.
				if ((fragFlags[i] & MatchingFragmentFlags.B) == MatchingFragmentFlags.B || (fragFlags[i] & MatchingFragmentFlags.C) == MatchingFragmentFlags.C)
				{
					format.Append("|");
					if ((fragFlags[i] & MatchingFragmentFlags.C) == 0)
					{
						display.Append("%");
					}
					else if ((fragFlags[i] & MatchingFragmentFlags.B) == 0)
					{
						display.Append("#");
					}
					else
					{
						display.Append(";");
					}
				}
				else
				{
					display.Append("!");
				}
			}
			return new PufSequence
			{
				Format = format.ToString(), Display = display.ToString()
			};
		}
	}
}
