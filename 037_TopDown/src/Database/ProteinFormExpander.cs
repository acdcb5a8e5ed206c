using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Proteomics;

namespace TopDown.Database
{
    /// <summary>
    /// Turns one annotated sequence into the protein forms a warehouse stores: with and without the
    /// initial methionine, with each terminal modification, and "shotgun annotated" (no
    /// modifications, all of them at once, and optionally each one alone).
    /// </summary>
    public class ProteinFormExpander
    {
        /// <summary>
        /// The form itself and, when it starts the protein with a methionine, the form without it
        /// (features shift one place left; a feature on the methionine is dropped).
        /// </summary>
        public IEnumerable<ISequenceFeatures> ExpandInitialMethionineCleavage(ISequenceFeatures sequenceFeatures)
        {
            yield return sequenceFeatures;

            if (sequenceFeatures.ContainsNTerminus && sequenceFeatures.Sequence.Length > 1 && sequenceFeatures.Sequence[0] == 'M')
            {
                var cleaved = sequenceFeatures.CloneWithDifferentFeatures(sequenceFeatures.Features
                    .Where(x => x.StartIndex > 0)
                    .Select(x => x.CloneWithDifferentIndexes(x.StartIndex - 1, x.EndIndex - 1)));
                cleaved.Sequence = sequenceFeatures.Sequence.Substring(1);
                yield return cleaved;
            }
        }

        /// <summary>
        /// Each form, and for each form that starts the protein one more per terminal modification:
        /// the RESID modification for that terminus on its first residue, in place of any feature
        /// already there, marked always present so shotgun annotation keeps it on every form. A
        /// residue RESID has no such modification for gets none.
        /// </summary>
        public IEnumerable<ISequenceFeatures> ExpandTerminalModifications(IEnumerable<ISequenceFeatures> sequenceFeatures, IEnumerable<TerminalModification> terminalModifications)
        {
            foreach (var form in sequenceFeatures)
            {
                yield return form;

                if (!form.ContainsNTerminus || form.Sequence.Length == 0)
                {
                    continue;
                }

                foreach (var terminalModification in terminalModifications)
                {
                    if (!HasResidId(terminalModification.Type, form.Sequence[0], out var residId))
                    {
                        continue;
                    }

                    var features = form.Features.Where(x => x.StartIndex != 0).ToList();
                    var terminal = ProteinFeature.CreateResidPtm(0, residId);
                    terminal.IsAlwaysPresent = true;
                    features.Add(terminal);
                    yield return form.CloneWithDifferentFeatures(features);
                }
            }
        }

        /// <summary>
        /// The form with only its always-present features; when it has optional features, the form
        /// with all of them if there are at most maxFeatures, and with includeOneOfEachFeature also
        /// one form per optional feature when there are several.
        /// </summary>
        public IEnumerable<ISequenceFeatures> ShotgunAnnotate(ISequenceFeatures sequenceFeatures, int maxFeatures, bool includeOneOfEachFeature)
        {
            var always = sequenceFeatures.Features.Where(x => x.IsAlwaysPresent).ToList();
            var optional = sequenceFeatures.Features.Where(x => !x.IsAlwaysPresent).ToList();

            yield return sequenceFeatures.CloneWithDifferentFeatures(always);

            if (optional.Count == 0)
            {
                yield break;
            }

            if (optional.Count <= maxFeatures)
            {
                yield return sequenceFeatures.Clone();
            }

            if (includeOneOfEachFeature && optional.Count > 1)
            {
                foreach (var feature in optional)
                {
                    yield return sequenceFeatures.CloneWithDifferentFeatures(always.Append(feature));
                }
            }
        }

        private static bool HasResidId(TerminalModificationTypeHack type, char residue, out int residId)
        {
            try
            {
                residId = TerminalModification.GetResidId(type, residue);
                return true;
            }
            catch (System.ArgumentOutOfRangeException)
            {
                residId = 0;
                return false;
            }
        }
    }
}
