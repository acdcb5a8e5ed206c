using System.Collections.Generic;

namespace TopDown.InstrumentData
{
    /// <summary>
    /// A named set of key/value parameters owned by one processing type
    /// </summary>
    public class ParameterSet
    {
        public ParameterSet()
        {
            Parameters = new List<ParameterSetEntry>();
        }

        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual string OwningTypeFullName { get; set; }

        public virtual string OwningInterfaceFullName { get; set; }

        public virtual bool IsDefault { get; set; }

        public virtual bool IsSelected { get; set; }

        public virtual string AdditionalParameter { get; set; }

        public virtual IList<ParameterSetEntry> Parameters { get; set; }

        /// <summary>
        /// True when the set was stored for type T (its full name is the set's owning type).
        /// </summary>
        public virtual bool IsOwnedBy<T>()
        {
            return OwningTypeFullName == typeof(T).FullName;
        }

        /// <summary>
        /// True when T implements the interface the set was stored for.
        /// </summary>
        public virtual bool IsImplementedBy<T>()
        {
            foreach (var implemented in typeof(T).GetInterfaces())
            {
                if (implemented.FullName == OwningInterfaceFullName) return true;
            }
            return false;
        }

        /// <summary>
        /// A key the set lacks is added with its default value, so the set then holds every
        /// parameter its owner reads; parameterKeys is kept in step.
        /// </summary>
        public static void CheckParameter(ISet<string> parameterKeys, ParameterSet parameterSet, string key, string defaultValue)
        {
            if (parameterKeys.Contains(key)) return;
            parameterSet.Parameters.Add(new ParameterSetEntry { Key = key, Value = defaultValue });
            parameterKeys.Add(key);
        }
    }
}
