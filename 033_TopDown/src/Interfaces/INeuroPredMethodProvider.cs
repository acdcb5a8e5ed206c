/*
 * Lists the available prediction methods and their names, and fetches one method by name.
 */
using System.Collections.Generic;

namespace TopDown.Interfaces
{
    public interface INeuroPredMethodProvider
    {
        IEnumerable<string> GetMethodNames();
        IEnumerable<INeuroPredMethod> GetMethods();

        INeuroPredMethod GetMethod(string name);
    }
}
