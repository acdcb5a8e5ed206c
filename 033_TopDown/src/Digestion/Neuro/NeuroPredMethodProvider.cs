/*
 * Lists the stored method names and yields one method per name from GetMethod, in the same order
 * as the names.
 */
using System.Collections.Generic;
using TopDown.Interfaces;

namespace TopDown.Digestion.Neuro
{
    public partial class NeuroPredMethodProvider : INeuroPredMethodProvider
    {
        public IEnumerable<string> GetMethodNames()
        {
            return _methodNames;
        }

        public IEnumerable<INeuroPredMethod> GetMethods()
        {
            // Iterator runs lazily, so GetMethod is called only as the caller enumerates, and
            // again on every new enumeration.
            foreach (var modelName in _methodNames)
                yield return GetMethod(modelName);
        }
    }
}
