using System.Collections.Generic;
using TopDown.Biochemistry;
using TopDown.Interfaces;
using TopDown.Results;
using TopDown.Tools;

namespace TopDown.Search
{
	/// <summary>
	/// Slides a start/end window along the residues to find stretches whose mass matches the
	/// precursor within tolerance.
	/// </summary>
	public class ProteoformSlider
	{
		public IEnumerable<IntRange> Slide(ICandidateProteoform proteoform, double precursorMass, 
			Tolerance precursorTolerance, MassType precursorMassType, ICoreInformationProvider coreInformationProvider)
		{
			IList<IntRange> ranges = new List<IntRange>();
			ChemicalProteoform chemicalProteoform = proteoform.Proteoform;

			// Accepted window: for precursor 1000 with an error of 0.01, stretch masses from
			// 999.99 to 1000.01 are hits.
			double precursorError = precursorTolerance.GetTolerance(precursorMass);
			// If even the whole proteoform is lighter than the lowest accepted mass, no stretch of
			// it can match, so return no ranges.
			if (chemicalProteoform.GetMass(precursorMassType) < precursorMass - precursorError)
			{
				return ranges;
			}
			// Running mass of the current stretch, seeded with one water for the termini; residues
			// are added at the end and removed at the start.
			double waterMass = coreInformationProvider.GetWaterMass(precursorMassType);

			IResidue[] aminoAcids = proteoform.FullLengthAminoAcids;

			// Null residue slots are skipped; the window only ever rests on non-null indices.
			int startIndex = aminoAcids.GetNextNotNullIndex(-1);
			int endIndex = startIndex;

			int lastEndIndex = endIndex;
			int length = aminoAcids.Length;

			while (startIndex <= length && endIndex <= length)
			{
				//precursor mass that we're trying to match to
				double massDifference = precursorMass - waterMass;
				if (massDifference > precursorError)
				{
					//sequence mass is still too small, append bigger end
					if (endIndex == length)
					{
						//nothing to append, we're done
						break;
					}
					waterMass += aminoAcids[endIndex].GetMass(precursorMassType);
					// Remember the last residue actually added, since endIndex already points past
					// it.
					lastEndIndex = endIndex;
					endIndex = aminoAcids.GetNextNotNullIndex(endIndex);
				}
				else if (massDifference < -1 * precursorError)
				{
					// sequence mass is too big, append smaller start
					if (startIndex == length)
					{
						//nothing to append, we're done
						break;
					}
					waterMass -= aminoAcids[startIndex].GetMass(precursorMassType);
					startIndex = aminoAcids.GetNextNotNullIndex(startIndex);
				}
				else
				{
					//close enough - this is a hit
					if (startIndex > 0 || endIndex < length)
					{
						// The stretch covering the whole sequence is not reported; only shorter
						// stretches are. The range ends inclusively at the last added residue.
						ranges.Add(new IntRange(startIndex, lastEndIndex));
					}
					if (startIndex == length)
					{
						break;
					}
					// Drop the first residue after a hit so that later stretches starting further
					// right are tested.
					waterMass -= aminoAcids[startIndex].GetMass(precursorMassType);
					startIndex = aminoAcids.GetNextNotNullIndex(startIndex);
				}
			}

			return ranges;
		}
	}
}
