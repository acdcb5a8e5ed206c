using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace TopDown
{
    /// <summary>
    /// A named set of settings kept as text under string keys, so a set can be saved and loaded
    /// whatever its concrete type. Values are written and read with the invariant culture;
    /// tolerances are kept as text such as "10ppm" or "0.5Da".
    /// </summary>
    [DataContract]
    public abstract class ParametersBase : IParametersBase
    {
        [DataMember]
        private Dictionary<string, string> _parameters = new Dictionary<string, string>();

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// A new set starts with its default values.
        /// </summary>
        protected ParametersBase()
        {
            EnsureDefaultValues();
        }

        /// <summary>
        /// Adds the value of every setting that is missing, leaving values already set alone.
        /// </summary>
        public abstract void EnsureDefaultValues();

        public IEnumerable<KeyValuePair<string, string>> GetAllParameters() => _parameters;

        /// <summary>
        /// A plain set has no child sets.
        /// </summary>
        public virtual IEnumerable<IParametersBase> GetChildParameters() => Enumerable.Empty<IParametersBase>();

        public IEnumerable<T> GetDelimitedParameter<T>(string key) where T : struct => GetDelimitedParameter<T>(key, ',');

        public IEnumerable<T> GetDelimitedParameter<T>(string key, params char[] separator) where T : struct
        {
            return GetParameter(key).Split(separator, StringSplitOptions.RemoveEmptyEntries).Select(x => Parse<T>(x.Trim())).ToList();
        }

        /// <summary>
        /// A missing key throws KeyNotFoundException naming the key.
        /// </summary>
        public string GetParameter(string key)
        {
            if (!_parameters.TryGetValue(key, out var value))
            {
                throw new KeyNotFoundException($"Parameter '{key}' is not set.");
            }

            return value;
        }

        public T GetParameter<T>(string key) where T : struct => Parse<T>(GetParameter(key));

        public T GetParameterIfExists<T>(string key, T fallbackValue) where T : struct
        {
            return TryGetParameter<T>(key, out var value) ? value : fallbackValue;
        }

        /// <summary>
        /// Reads text such as "10ppm", "10 ppm" or "0.5Da": a number followed by a MassUnit name
        /// in any case.
        /// </summary>
        public ITolerance GetTolerance(string key)
        {
            var text = GetParameter(key).Trim();
            var unitStart = text.Length;
            while (unitStart > 0 && char.IsLetter(text[unitStart - 1]))
            {
                unitStart--;
            }

            var value = double.Parse(text.Substring(0, unitStart).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            var unit = Enum.Parse<MassUnit>(text.Substring(unitStart), true);

            return Tolerance.Create(value, unit);
        }

        public bool HasParameter(string key) => _parameters.ContainsKey(key);

        /// <summary>
        /// With overwriteValue false an existing value is kept, which is how defaults are filled.
        /// </summary>
        public void SetParameter(string key, object value, bool overwriteValue = true)
        {
            var text = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();
            SetParameter(key, text, overwriteValue);
        }

        public void SetParameter(string key, string value, bool overwriteValue = true)
        {
            if (overwriteValue || !_parameters.ContainsKey(key))
            {
                _parameters[key] = value;
            }
        }

        public bool TryGetParameter(string key, [MaybeNullWhen(false)] out string value) => _parameters.TryGetValue(key, out value);

        public bool TryGetParameter<T>(string key, [MaybeNullWhen(false)] out T value) where T : struct
        {
            if (_parameters.TryGetValue(key, out var text))
            {
                try
                {
                    value = Parse<T>(text);
                    return true;
                }
                catch (FormatException)
                {
                }
            }

            value = default;
            return false;
        }

        private static T Parse<T>(string text) where T : struct
        {
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), text, true);
            }

            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
