/*
 * Wraps another proteoform provider and lazily doubles its output. Each proteoform it yields is
 * followed by a copy with the configured modification applied, using that modification's own
 * chemical formula, so consumers see the unmodified and modified forms interleaved in that order.
 */
using System.Collections.Generic;
using TopDown.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.Search
{
    public class ApplyModificationAmbiguousProteoformProvider : IAmbiguousProteoformProvider
    {
        private IAmbiguousProteoformProvider _original;
        private IModification _modification;
        private IElementProvider _elementProvider;
        public ApplyModificationAmbiguousProteoformProvider(IAmbiguousProteoformProvider original, IModification modification, IElementProvider elementProvider)
        {
            _original = original;
            _modification = modification;
            _elementProvider = elementProvider;
        }
        public IEnumerable<IAmbiguousProteoform> GetProteoforms()
        {
            foreach (var proteoform in _original.GetProteoforms())
            {
                yield return proteoform;
                yield return new ModifiedAmbiguousProteoform(proteoform, _modification,
                    _modification.GetChemicalFormula());
            }
        }
    }
}
