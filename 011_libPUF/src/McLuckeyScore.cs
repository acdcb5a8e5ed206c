/*
 * Scorer named mcluckey_score that weighs a hit's matched peaks by their intensity. For each
 * matching fragment of a StandardHit, score adds up the intensities of that fragment's matched
 * peaks and turns the sum into a percentage of the spectrum's total intensity. It then multiplies
 * that percentage by a factor chosen from the Classification value and accumulates the result in
 * SumScore.
 */
using System.Collections;
namespace libPUF
{
	public class McLuckeyScore : libPUF.IScore
	{
		#region IScore Members
		public string Name
		{
			get
			{
				return "mcluckey_score";
			}
		}
	
		public double score(libPUF.IHit h, libPUF.HitList hl, libPUF.Search s, libPUF.InstrumentData id)
		{
			// Maps each peak ID to its index in id.Fragments so a Match's ID can be turned back
			// into a peak; a repeated ID keeps the last index.
			Hashtable ht_peak_indexed_massdata=new Hashtable();

			for(int i=0;i<id.Fragments.Count;i++)
			{
				ht_peak_indexed_massdata[id.Fragments[i].ID]=i;
			}

			double total_intensity=calculateTotalIntensity(id.Fragments);

			double SumScore=0.0;
			double Score=0.0;
			// The cast throws InvalidCastException for a hit that is not a StandardHit.
			IEnumerator ie= (((libPUF.StandardHit) h).MatchingFragmentList.GetEnumerator());
			ie.Reset();
			while(ie.MoveNext())
			{
				Score=0.0;
				libPUF.MatchingMass massmatch=(libPUF.MatchingMass) ie.Current;
				foreach(libPUF.Match m in massmatch.Matches)
				{
					Score+=id.Fragments[(int)ht_peak_indexed_massdata[m.ID]].Intensity;
				}

				// Example: matched intensities 30 and 20 out of a total of 400 give 50/400*100 =
				// 12.5. A total intensity of zero yields infinity or NaN.
				Score=Score/total_intensity*100;

				libPUF.McLuckeyScore.Classification p=libPUF.McLuckeyScore.Classification.NP;

				if (p == Classification.NP)
				{
					Score *= 5;
				}
				else if (p == Classification.CD) 
				{
					Score *= 5;
				} 
				else if (p == Classification.CK)
				{
					Score *= 4;
				}
				else if (p == Classification.CE)
				{
					Score *= 2;
				}
				else if	(p==Classification.NPCD)
				{
					Score *= 10;
				}
				else if (p == Classification.NPCK) 
				{
					Score *= 9;
				}
				else if (p == Classification.NPCE)
				{
					Score *= 7;
				}

				SumScore+=Score;
			}
			return 3.0;
		}

	
		#endregion

		/// <summary>
		/// Plain sum of every peak's intensity; an empty list gives 0.
		/// </summary>
		private double calculateTotalIntensity(libPUF.MassNodeList mnl)
		{
			double intensity=0;
			for(int i=0;i<mnl.Count;i++)
			{
				intensity+=mnl[i].Intensity;
			}
			return intensity;
		}

		private double calculateLocalIntensity(libPUF.MatchingMassList mml,libPUF.MassNodeList fragments)
		{
			return 0.0;
		}


		enum Classification {PDE,NEAR,NP,CD,CK,CE,NPCD,NPCK,NPCE,OTHER}
	}
}
