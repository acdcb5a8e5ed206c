/*
 * Scorer named p_score that gives the probability of a Poisson count with mean k reaching the
 * hit's number of matching fragments. The mean k grows with the search's fragment tolerance and
 * the spectrum's peak count.
 */
using System;
namespace libPUF
{
	public class PScore : libPUF.IScore
	{
		#region IScore Members

		public string Name
		{
			get
			{
				return "p_score";
			}
		}

		public double score(libPUF.IHit h, libPUF.HitList hl, libPUF.Search s, libPUF.InstrumentData id)
		{
			// Returns 0.0 when the parameters carry no fragment tolerance or the hit is not a
			// StandardHit, and 1.0 when the hit has no matching fragments.
			if(!(s.getSearchParameters() is libPUF.ISpFragment)) return 0.0;

			double _mf_tol;

			_mf_tol=((libPUF.ISpFragment)s.getSearchParameters()).FragmentTolerance.Value;

			if(!(h is libPUF.StandardHit)) return 0.0;
			int matching_fragments=((libPUF.StandardHit) h).MatchingFragmentList.Count;
			if(matching_fragments<1) return 1.0;
			else return calculate(matching_fragments,id.Fragments.Count,_mf_tol);
		}
		#endregion

		public double calculate(int matching_fragments, int total_fragments, double frag_tol)
		{
			// Computes 1 − e^−k · Σ k^i/i! over i from 0 to n−1. For example, n=2 and k=1 give 1 −
			// 2/e ≈ 0.264.
			double k=4*frag_tol/111.1*total_fragments;
			double e=Math.Exp(-k);
			double t1=1;
			double n1=1;
			double sum=1;

			for(int i=1;i<matching_fragments;i++)
			{
				t1=t1*k;
				n1=n1*i;
				sum+=(t1/n1);

			}

			return 1-sum*e;
		}

	}
}
