/*
 * Presents an inclusive slice from leftIndex to rightIndex of a larger chemical proteoform as a
 * proteoform in its own right. The sequence is cut from the full one on every read, but
 * modifications are filtered and re-indexed once, at construction. Terminal modifications carry
 * over only when the slice reaches that end. The mass comes from the caller and is not recomputed.
 * The nested biological view maps slice positions back onto isoform coordinates through the full
 * proteoform's start index.
 */
using System.Collections.Generic;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Search;
using TopDownProteomics.Chemistry;

namespace TopDown.Proteomics
{
    public class SubChemicalProteoform : IResultChemicalProteoform
    {
        private IResultChemicalProteoform _fullChemicalProteoform;
        private int _leftIndex;
        private int _rightIndex;
        private IDualMass _mass;

        /// <summary>
        /// Both indices are inclusive and zero-based in the full proteoform's sequence.
        /// </summary>
        public SubChemicalProteoform(IResultChemicalProteoform fullChemicalProteoform, int leftIndex, int rightIndex, IDualMass mass)
        {
            _fullChemicalProteoform = fullChemicalProteoform;
            _leftIndex = leftIndex;
            _rightIndex = rightIndex;
            _mass = mass;

            // Passing this makes the biological view's ChemicalProteoform point back at the slice
            // rather than the full proteoform.
            BiologicalProteoform = new SubBiologicalProteoform(fullChemicalProteoform.BiologicalProteoform, this);
            // When the full proteoform has no modification collection, Modifications stays null
            // rather than empty.
            if (fullChemicalProteoform.Modifications != null)
            {
                var tempMods = new List<IIndexedModificationIdentifier>();
                foreach (var mod in fullChemicalProteoform.Modifications)
                {
                    // Inclusive range check; with left 10 and right 20, a mod at 15 is kept and
                    // reported at 5, and mods at 9 or 21 are dropped.
                    if (mod.Index >= leftIndex && mod.Index <= rightIndex)
                    {
                        tempMods.Add(new ShiftedModificationIdentifier(mod, leftIndex));
                    }
                }

                Modifications = tempMods;
            }
        }

        public string Sequence
        {
            get
            {
                // Length is right minus left plus one, so indices 3..5 give three residues.
                return _fullChemicalProteoform.Sequence.Substring(_leftIndex, _rightIndex - _leftIndex + 1);
            }
        }

        public IModificationIdentifier NTerminalModification
        {
            get
            {
                // Only a slice starting at residue 0 keeps the N-terminal modification; any inner
                // slice reports none.
                if (_leftIndex == 0)
                {
                    return _fullChemicalProteoform.NTerminalModification;
                }

                return null;

            }
        }

        public IModificationIdentifier CTerminalModification
        {
            get
            {
                // The C-terminal modification is kept only when the slice ends on the full
                // sequence's last residue.
                if (_rightIndex == _fullChemicalProteoform.Sequence.Length - 1)
                {
                    return _fullChemicalProteoform.CTerminalModification;
                }

                return null;
            }
        }

        public ICollection<IIndexedModificationIdentifier> Modifications { get; private set; }

        public IBiologicalProteoform BiologicalProteoform { get; }

        /// <summary>
        /// Returns the mass given to the constructor, so it reflects whatever the caller computed
        /// for this slice.
        /// </summary>
        public double GetMass(MassType massType)
        {
            return _mass.GetMass(massType);
        }

        private class SubBiologicalProteoform : IBiologicalProteoform
        {
            private IBiologicalProteoform _original;
            private SubChemicalProteoform _subChemicalProteoform;

            public SubBiologicalProteoform(IBiologicalProteoform original, SubChemicalProteoform chemicalProteoform)
            {
                _original = original;
                _subChemicalProteoform = chemicalProteoform;
            }

            public IProteinIsoformSummary Isoform => _original.Isoform;

            public IChemicalProteoform ChemicalProteoform => _subChemicalProteoform;

            /// <summary>
            /// Slice positions are offset by the original's start; with original start 50 and left
            /// 10, StartIndex is 60, and with right 20, EndIndex is 70.
            /// </summary>
            public int StartIndex => _subChemicalProteoform._leftIndex + _original.StartIndex;

            public int EndIndex => _subChemicalProteoform._rightIndex + _original.StartIndex;

            /// <summary>
            /// Uses a null-conditional read, so Description returns null when there is no original
            /// biological proteoform.
            /// </summary>
            public string Description => _original?.Description;

            public ICollection<IProteinFeature> AppliedSequenceFeatures => _original.AppliedSequenceFeatures;
        }

        private class ShiftedModificationIdentifier : IIndexedModificationIdentifier
        {
            private IIndexedModificationIdentifier _original;
            private int _shift;

            public ShiftedModificationIdentifier(IIndexedModificationIdentifier original, int shift)
            {
                _original = original;
                _shift = shift;
            }

            /// <summary>
            /// Only the index is shifted, by the slice's left bound.
            /// </summary>
            public int Index => _original.Index - _shift;

            public string ModificationSetId => (_original as IModificationIdentifier).ModificationSetId;

            public int ModificationId => (_original as IModificationIdentifier).ModificationId;

            public int CompareTo(object obj)
            {
            #nullable disable
                // Ordering is delegated to the wrapped identifier, so the shift plays no part in
                // comparisons.
                return (_original as IIndexedModificationIdentifier).CompareTo(obj);
            #nullable enable
            }

            public int CompareTo(IIndexedModificationIdentifier other)
            {
                return _original.CompareTo(other);
            }

            public bool TryGetModification(out IModification modification)
            {
                return (_original as IModificationIdentifier).TryGetModification(out modification);
            }
        }
    }
}
