/*
 * Inverts a wrapped condition: both Evaluate overloads forward their arguments to the input and
 * return the opposite result.
 */
using TopDown.Interfaces;
using System.Collections.Generic;

namespace TopDown.BasicSearch.HighThroughput
{
	public class NotHTCondition : IHighThroughputCondition
	{
		#region Private Fields

		private IHighThroughputCondition _input;

		#endregion

		#region Constructors
		/// <summary>
		/// A null input is stored as is and fails only when Evaluate is called.
		/// </summary>
		public NotHTCondition(IHighThroughputCondition input)
		{
			_input = input;
		}
		#endregion

		#region Public Methods
		public bool Evaluate(TargetFragmentCoveragesPair targetFragmentCoveragesPair)
		{
			return !_input.Evaluate(targetFragmentCoveragesPair);
		}

        public bool Evaluate(Target target, ICollection<ISequenceTagHit> sequenceTagHits)
        {
			return !_input.Evaluate(target, sequenceTagHits);
        }
        #endregion
    }
}
