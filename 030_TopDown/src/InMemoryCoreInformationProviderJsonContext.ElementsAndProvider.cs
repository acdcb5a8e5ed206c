/*
 * Supplies System.Text.Json metadata and direct writers for ElementForJson, arrays of
 * ElementForJson, and InMemoryCoreInformationProvider. The property and constructor-parameter
 * tables tell the serializer how to read and build each type. The serialize handlers write JSON
 * straight to a Utf8JsonWriter, with the array writer calling the element writer once per item.
 * Each Create_ method first defers to any converter registered at runtime, otherwise builds the
 * metadata, and in both cases marks this context as the resolver. The public accessors cache the
 * result on first use.
 */
namespace TopDown
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using TopDown.Biochemistry;
    using TopDown.Digestion;
    using TopDown.MassSpectrometry;
    using TopDown.Tools;
    using TopDownProteomics.Chemistry;

    internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the seven property descriptors for ElementForJson. Each getter and setter is a
        /// static lambda that casts the boxed instance back to ElementForJson. Because
        /// JsonPropertyName is null on every entry, each JSON name is the plain property name.
        /// </summary>
        private static JsonPropertyInfo[] ElementForJsonPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[7];

            // With the default ignore condition and number handling, AtomicNumber is always
            // written and read as a plain JSON number.
            var info0 = new JsonPropertyInfoValues<int> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(ElementForJson), Converter = null, Getter = static obj => ((ElementForJson)obj).AtomicNumber, Setter = static (obj, value) => ((ElementForJson)obj).AtomicNumber = value, IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "AtomicNumber", JsonPropertyName = null };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            var info1 = new JsonPropertyInfoValues<string> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(ElementForJson), Converter = null, Getter = static obj => ((ElementForJson)obj).Name, Setter = static (obj, value) => ((ElementForJson)obj).Name = value, IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "Name", JsonPropertyName = null };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            var info2 = new JsonPropertyInfoValues<string> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(ElementForJson), Converter = null, Getter = static obj => ((ElementForJson)obj).Symbol, Setter = static (obj, value) => ((ElementForJson)obj).Symbol = value, IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "Symbol", JsonPropertyName = null };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            var info3 = new JsonPropertyInfoValues<double> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(ElementForJson), Converter = null, Getter = static obj => ((ElementForJson)obj).MonoisotopicMass, Setter = static (obj, value) => ((ElementForJson)obj).MonoisotopicMass = value, IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "MonoisotopicMass", JsonPropertyName = null };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<double>(options, info3);

            var info4 = new JsonPropertyInfoValues<double> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(ElementForJson), Converter = null, Getter = static obj => ((ElementForJson)obj).AverageMass, Setter = static (obj, value) => ((ElementForJson)obj).AverageMass = value, IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "AverageMass", JsonPropertyName = null };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<double>(options, info4);

            // Isotopes has no getter or setter and its IgnoreCondition is Always, so it is never
            // written or read. The isotope data travels only through IsotopesForJson, which is the
            // next entry.
            var info5 = new JsonPropertyInfoValues<IReadOnlyCollection<IIsotope>> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(ElementForJson), Converter = null, Getter = null, Setter = null, IgnoreCondition = JsonIgnoreCondition.Always, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "Isotopes", JsonPropertyName = null };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<IReadOnlyCollection<IIsotope>>(options, info5);

            // This is the one property of ElementForJson that is an array of another type, so its
            // value goes through the IsotopeForJson metadata.
            var info6 = new JsonPropertyInfoValues<IsotopeForJson[]> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(ElementForJson), Converter = null, Getter = static obj => ((ElementForJson)obj).IsotopesForJson, Setter = static (obj, value) => ((ElementForJson)obj).IsotopesForJson = value, IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "IsotopesForJson", JsonPropertyName = null };
            properties[6] = JsonMetadataServices.CreatePropertyInfo<IsotopeForJson[]>(options, info6);

            return properties;
        }

        /// <summary>
        /// Writes an element as one JSON object, or as a JSON null when the element is null.
        /// Property order is AtomicNumber, Name, Symbol, MonoisotopicMass, AverageMass,
        /// IsotopesForJson. Isotopes is left out, which matches its Always ignore condition.
        /// </summary>
        private void ElementForJsonSerializeHandler(Utf8JsonWriter writer, global::TopDown.ElementForJson? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_AtomicNumber, value.AtomicNumber);
            writer.WriteString(PropName_Name, value.Name);
            writer.WriteString(PropName_Symbol, value.Symbol);
            writer.WriteNumber(PropName_MonoisotopicMass, value.MonoisotopicMass);
            writer.WriteNumber(PropName_AverageMass, value.AverageMass);
            // Only the name is written here, so IsotopeForJsonArraySerializeHandler must emit
            // exactly one JSON value next. Otherwise the object would be malformed.
            writer.WritePropertyName(PropName_IsotopesForJson);
            IsotopeForJsonArraySerializeHandler(writer, value.IsotopesForJson);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the six ElementForJson constructor parameters in signature order, positions 0
        /// to 5. The serializer pairs them with JSON properties by name. Isotopes has no parameter,
        /// so it can never come from JSON. No parameter declares a default, and DefaultValue is
        /// default(T) for each, for example 0 for atomicNumber.
        /// </summary>
        private static JsonParameterInfoValues[] ElementForJsonCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "atomicNumber",
                ParameterType = typeof(int),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default(int)!
            },
            new()
            {
                Name = "name",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = default(string)!
            },
            new()
            {
                Name = "symbol",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = default(string)!
            },
            new()
            {
                Name = "monoisotopicMass",
                ParameterType = typeof(double),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = default(double)!
            },
            new()
            {
                Name = "averageMass",
                ParameterType = typeof(double),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = default(double)!
            },
            new()
            {
                Name = "isotopesForJson",
                ParameterType = typeof(IsotopeForJson[]),
                Position = 5,
                HasDefaultValue = false,
                DefaultValue = default(IsotopeForJson[])!
            }
        };

        /// <summary>
        /// Fetches the array metadata once through Options.GetTypeInfo and keeps it in the backing
        /// field. The cast requires the options to resolve ElementForJson[] to a JsonTypeInfo of
        /// that exact type.
        /// </summary>
        public JsonTypeInfo<global::TopDown.ElementForJson[]> ElementForJsonArray => _ElementForJsonArray ??= (JsonTypeInfo<global::TopDown.ElementForJson[]>)Options.GetTypeInfo(typeof(global::TopDown.ElementForJson[]));

        /// <summary>
        /// A converter for ElementForJson[] registered in the options at runtime takes precedence.
        /// Only when none exists is array metadata built here.
        /// </summary>
        private JsonTypeInfo<global::TopDown.ElementForJson[]> Create_ElementForJsonArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TopDown.ElementForJson[]>(options, out JsonTypeInfo<global::TopDown.ElementForJson[]> jsonTypeInfo))
            {
                var info = new JsonCollectionInfoValues<global::TopDown.ElementForJson[]>
                {
                    // ObjectCreator is null because an array has no parameterless constructor to
                    // call.
                    ObjectCreator = null,
                    SerializeHandler = ElementForJsonArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, info);
                jsonTypeInfo.NumberHandling = default;
            }

            // This runs on both paths, so even a runtime converter's info is tied back to this
            // context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes the array as a JSON array, or as a JSON null when the array itself is null. An
        /// empty array gives "[]".
        /// </summary>
        private void ElementForJsonArraySerializeHandler(Utf8JsonWriter writer, global::TopDown.ElementForJson[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                global::TopDown.ElementForJson? local = value[i];
                // Each item goes through the element writer, so a null entry becomes a JSON null
                // inside the array. For example, { e, null } is written as [ {...}, null ].
                ElementForJsonSerializeHandler(writer, local);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Lazily resolves and caches the provider metadata in the same way as the
        /// ElementForJsonArray accessor.
        /// </summary>
        public JsonTypeInfo<global::TopDown.InMemoryCoreInformationProvider> InMemoryCoreInformationProvider => _InMemoryCoreInformationProvider ??= (JsonTypeInfo<global::TopDown.InMemoryCoreInformationProvider>)Options.GetTypeInfo(typeof(global::TopDown.InMemoryCoreInformationProvider));

        /// <summary>
        /// Builds object metadata for InMemoryCoreInformationProvider unless a runtime converter
        /// for that type is registered.
        /// </summary>
        private JsonTypeInfo<global::TopDown.InMemoryCoreInformationProvider> Create_InMemoryCoreInformationProvider(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TopDown.InMemoryCoreInformationProvider>(options, out JsonTypeInfo<global::TopDown.InMemoryCoreInformationProvider> jsonTypeInfo))
            {
                var info = new JsonObjectInfoValues<global::TopDown.InMemoryCoreInformationProvider>
                {
                    // ObjectCreator is null because the provider is built only through its
                    // sixteen-argument constructor. The creator casts args by position, so
                    // InMemoryCoreInformationProviderCtorParamInit must list its parameters in the
                    // same order. For instance, args[10] through args[13] are doubles and args[14]
                    // and args[15] are MassPair values. Any mismatch makes a cast throw.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator =  static args => new global::TopDown.InMemoryCoreInformationProvider((global::TopDown.Residue[])args[0], (global::TopDown.ElementForJson[])args[1], (global::TopDown.Biochemistry.Modification[])args[2], (global::TopDown.Biochemistry.ModificationGroup[])args[3], (global::TopDown.Biochemistry.Modification[][])args[4], (global::TopDown.Biochemistry.ModificationSet[])args[5], (global::TopDown.MassSpectrometry.IonType[])args[6], (global::System.Collections.Generic.Dictionary<string, global::TopDown.MassSpectrometry.FragmentationMethod>)args[7], (global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::TopDown.MassSpectrometry.IonType>>)args[8], (global::TopDown.Digestion.CleavageRule[])args[9], (double)args[10], (double)args[11], (double)args[12], (double)args[13], (global::TopDown.Tools.MassPair)args[14], (global::TopDown.Tools.MassPair)args[15]),
                    PropertyMetadataInitializer = _ => InMemoryCoreInformationProviderPropInit(options),
                    ConstructorParameterMetadataInitializer = InMemoryCoreInformationProviderCtorParamInit,
                    SerializeHandler = InMemoryCoreInformationProviderSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, info);
                // Default number handling means numbers in this type are not read from or written
                // as JSON strings unless the options say otherwise.
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
