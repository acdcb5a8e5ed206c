using System.Collections.Generic;

namespace TopDown.Digestion.Neuro
{
    public partial class NeuroPredMethodProvider : INeuroPredMethodProvider
    {
        private string[] _methodNames;

        public IEnumerable<string> GetMethodNames()
        {
            return _methodNames;
        }

        /// <summary>
        /// Deferred: nothing runs until enumerated, and each enumeration calls GetMethod again per
        /// name.
        /// </summary>
        public IEnumerable<INeuroPredMethod> GetMethods()
        {
            foreach (var modelName in _methodNames)
                yield return GetMethod(modelName);
        }
    }
}
