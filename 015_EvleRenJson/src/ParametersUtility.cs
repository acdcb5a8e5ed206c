/*
 * Saves and loads a list of ParametersBase objects as indented JSON with embedded type names,
 * sending every type lookup through a private binder. On load, names from the "EvleRen.Cadmium"
 * assembly are redirected to "EvleRen.I2MS". A name that does not resolve to a concrete
 * ParametersBase subtype becomes an UnknownParameters placeholder. Each loaded item and its direct
 * children then get default values. Lookup helpers pick one item by type, optionally also by a
 * name fragment.
 */
using System.IO;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown;

namespace EvleRen.Json
{
    public static class ParametersUtility
    {
        private class UnknownParametersBinder : ISerializationBinder
        {
            public void BindToName(System.Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = serializedType.Assembly.FullName;
                typeName = serializedType.FullName;
            }

            public System.Type BindToType(string assemblyName, string typeName)
            {
                // For example, "EvleRen.Cadmium.FooParameters" in "EvleRen.Cadmium" becomes
                // "EvleRen.I2MS.FooParameters" in "EvleRen.I2MS"; Replace changes every occurrence
                // in the type name.
                if (assemblyName == "EvleRen.Cadmium")
                {
                    assemblyName = "EvleRen.I2MS";
                    typeName = typeName.Replace("Cadmium", "I2MS");

                }

                var type = System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                // Only concrete ParametersBase subtypes are returned, and anything else maps to
                // the placeholder.
                if (type == null || !typeof(ParametersBase).IsAssignableFrom(type) || type.IsAbstract)
                {
                    return typeof(UnknownParameters);
                }

                return type;
            }
        }

        /// <summary>
        /// Placeholder for unresolved types; its empty EnsureDefaultValues lets it pass through the
        /// load loop unchanged.
        /// </summary>
        [DataContract]
        private class UnknownParameters : ParametersBase
        {
            public override void EnsureDefaultValues()
            {
            }
        }

        public static void Serialize(string parametersFilePath, IList<ParametersBase> parameters)
        {
            var serializerSettings = new JsonSerializerSettings()
            {
                SerializationBinder = new UnknownParametersBinder(),
                Formatting = Formatting.Indented,
                TypeNameHandling = TypeNameHandling.Auto,
            };

            // FileMode.Create truncates an existing file, so shorter output leaves no stale
            // trailing JSON.
            using (var fileStream = new FileStream(parametersFilePath, FileMode.Create, FileAccess.ReadWrite))
            using (var fileStreamWriter = new StreamWriter(fileStream))
            {
                // TypeNameHandling.Auto writes a $type entry where an element's runtime type
                // differs from ParametersBase, which the binder reads back on load.
                var serializedParameters = JsonConvert.SerializeObject(parameters, serializerSettings);

                fileStreamWriter.Write(serializedParameters);
            }
        }

        public static IList<ParametersBase>? Deserialize(string parametersFilePath)
        {
            using FileStream fileStream = new FileStream(parametersFilePath, FileMode.Open, FileAccess.Read);

            return Deserialize(fileStream);
        }

        public static IList<ParametersBase>? Deserialize(Stream parametersStream)
        {
            var serializerSettings = new JsonSerializerSettings()
            {
                SerializationBinder = new UnknownParametersBinder(),
                Formatting = Formatting.Indented,
                TypeNameHandling = TypeNameHandling.Auto
            };

            using var fileStreamReader = new StreamReader(parametersStream);

            // The result is null when the JSON text is the literal null, hence the check below.
            var parameters = JsonConvert.DeserializeObject<List<ParametersBase>>(fileStreamReader.ReadToEnd(), serializerSettings);
            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    p.EnsureDefaultValues();

                    // Only one level of children is visited; grandchildren do not get
                    // EnsureDefaultValues here.
                    var children = p.GetChildParameters();
                    if (children != null)
                        foreach (ParametersBase c in children)
                            c.EnsureDefaultValues();
                }
            }

            return parameters;
        }

        public static T? GetParametersOfType<T>(IList<ParametersBase> parameters, string nameContains) where T:ParametersBase
        {
            // This requires an exact type match, so subclasses are skipped, and Contains is
            // case-sensitive. SingleOrDefault throws if two items match.
            return (T?)parameters.SingleOrDefault((x) => {
                return x.GetType() == typeof(T) && x.Name != null && x.Name.Contains(nameContains);
            });
        }

        public static T? GetParametersOfType<T>(IList<ParametersBase> parameters) where T : ParametersBase
        {
            return (T?)parameters.SingleOrDefault((x) => {
                return x.GetType() == typeof(T);
            });
        }

        public static T? DeserializeSingleParametersOfType<T>(string parametersFilePath) where T : ParametersBase
        {
            // Unlike GetParametersOfType, `is T` also accepts subclasses. This returns null for a
            // null list and throws on several matches.
            return Deserialize(parametersFilePath)?.SingleOrDefault((x) => { return x is T; }) as T;
        }

        public static T? DeserializeSingleParametersOfType<T>(Stream parametersFileStream) where T : ParametersBase
        {
            return Deserialize(parametersFileStream)?.SingleOrDefault((x) => { return x is T; }) as T;
        }
    }
}
