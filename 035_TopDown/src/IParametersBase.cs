/*
 * Declares a named parameter store keyed by string. It can hold child stores, and on request it
 * converts stored text into value types, delimited lists or tolerances.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TopDown
{
    public interface IParametersBase
    {
        string Name { get; set; }

        IEnumerable<KeyValuePair<string, string>> GetAllParameters();

        IEnumerable<IParametersBase> GetChildParameters();

        /// <summary>
        /// This overload names no separators; the overload below lets the caller pass them.
        /// </summary>
        IEnumerable<T> GetDelimitedParameter<T>(string key) where T : struct;
        IEnumerable<T> GetDelimitedParameter<T>(string key, params char[] separator) where T : struct;

        string GetParameter(string key);

        T GetParameter<T>(string key) where T : struct;

        /// <summary>
        /// fallbackValue is the result the caller wants when the key is absent.
        /// </summary>
        T GetParameterIfExists<T>(string key, T fallbackValue) where T : struct;

        ITolerance GetTolerance(string key);

        bool HasParameter(string key);

        void SetParameter(string key, object value, bool overwriteValue = true);

        void SetParameter(string key, string value, bool overwriteValue = true);

        /// <summary>
        /// MaybeNullWhen(false) tells the compiler that value may be null whenever the method
        /// returns false.
        /// </summary>
        bool TryGetParameter(string key, [MaybeNullWhen(false)] out string value);

        /// <summary>
        /// The generic form limits T to value types, as the other typed getters do.
        /// </summary>
        bool TryGetParameter<T>(string key, [MaybeNullWhen(false)] out T value) where T : struct;
    }
}
