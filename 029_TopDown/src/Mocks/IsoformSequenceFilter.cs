/*
 * Wraps another isoform provider and passes on only the isoforms whose sequence is in a given
 * list; disposing the filter also disposes the wrapped provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Proteomics;
using TopDown.Interfaces;

namespace TopDown.Mocks
{
    public class IsoformSequenceFilter : IIsoformProvider
    {
        private readonly IIsoformProvider _isoformProvider;
        private readonly IList<string> _sequences;

        public IsoformSequenceFilter(IIsoformProvider isoformProvider, IEnumerable<string> sequences)
        {
            _isoformProvider = isoformProvider;
            _sequences = sequences.ToList();
        }

        public int GetIsoformCount()
        {
            return _sequences.Count;
        }

        public IEnumerable<ProteinIsoform> GetProteinIsoforms()
        {
            // Filtering is lazy, and each isoform costs a linear search of the sequence list.
            return _isoformProvider.GetProteinIsoforms().Where(i => _sequences.Contains(i.Sequence));
        }

        public void Dispose()
        {
            if (_isoformProvider != null)
                _isoformProvider.Dispose();
        }
    }
}
