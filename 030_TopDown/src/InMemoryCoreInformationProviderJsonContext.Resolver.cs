#nullable disable annotations
#pragma warning disable CS8765 // Nullability of type of parameter 'options' doesn't match overridden member (possibly because of nullability attributes).
#pragma warning disable CS0162 // Unreachable code

#pragma warning disable CA1508 // Avoid dead conditional code
#pragma warning disable CA1869 // Cache and reuse 'JsonSerializerOptions' instances

namespace TopDown
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using System.Runtime.CompilerServices;
    using TopDown.Biochemistry;
    using TopDown.Digestion;
    using TopDown.MassSpectrometry;
    using TopDown.Tools;
    using TopDownProteomics.Biochemistry;
    using TopDownProteomics.Proteomics;

    /// <summary>
    /// Source generated JsonSerializerContext for serializing and deserializing supported types.
    /// </summary>
    internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Only Default uses this instance, and Default passes it to the JsonSerializerOptions copy
        /// constructor, so the context works on its own copy and changes to that copy do not reach
        /// this object.
        /// </summary>
        private static readonly global::System.Text.Json.JsonSerializerOptions s_defaultOptions = new();

        /// <summary>
        /// The default <see cref="global::System.Text.Json.JsonSerializerOptions"/> and rules for this context.
        /// </summary>
        public static InMemoryCoreInformationProviderJsonContext Default { get; } = new(new(s_defaultOptions));

        /// <inheritdoc/>
        JsonTypeInfo IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, JsonSerializerOptions options)
        {
            // Every test is exact Type equality, not assignability, so a subtype or an
            // implementing class falls through. For example, asking for List<char> does not match
            // the ICollection<char> entry below and ends in null. Each supported type appears only
            // once, so the order of the checks changes no result, only how many comparisons run
            // before a match.
            if (type == typeof(bool))
            {
                // Each Create_ method gets the options argument, not s_defaultOptions, so the
                // metadata it returns reflects whatever options the caller is resolving with.
                return Create_Boolean(options);
            }

            if (type == typeof(char))
            {
                // System.Text.Json reads and writes a char as a JSON string of exactly one
                // character; a string of any other length fails to read.
                return Create_Char(options);
            }

            if (type == typeof(double))
            {
                // Under default number handling, NaN and the infinities are rejected as double
                // values, both when writing and when reading.
                return Create_Double(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::TopDown.MassSpectrometry.IonType>>))
            {
                // A dictionary with string keys maps to a JSON object whose property names become
                // the keys; the List<IonType> values resolve through their own entry further down.
                return Create_DictionaryStringListIonType(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, global::TopDown.MassSpectrometry.FragmentationMethod>))
            {
                // Values resolve through the FragmentationMethod entry below, so whatever governs
                // how that type reads or writes also applies inside this dictionary.
                return Create_DictionaryStringFragmentationMethod(options);
            }

            if (type == typeof(global::System.Collections.Generic.ICollection<char>))
            {
                // ICollection<char> is an interface with no constructor of its own, so on reading
                // System.Text.Json fills a List<char> in its place.
                return Create_ICollectionChar(options);
            }

            if (type == typeof(global::System.Collections.Generic.ICollection<global::TopDown.Digestion.CleavageInhibitor>))
            {
                // Handled like ICollection<char>, with each element resolved through the
                // CleavageInhibitor entry.
                return Create_ICollectionCleavageInhibitor(options);
            }

            if (type == typeof(global::System.Collections.Generic.ICollection<global::TopDown.Digestion.EnzymeCut>))
            {
                // Handled like ICollection<char>, with each element resolved through the EnzymeCut
                // entry.
                return Create_ICollectionEnzymeCut(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::TopDown.MassSpectrometry.IonType>))
            {
                // This is the exact List<IonType> used as the value type of the first dictionary
                // entry; IonType[] is a separate entry further down.
                return Create_ListIonType(options);
            }

            if (type == typeof(global::TopDown.Biochemistry.IModificationType))
            {
                // The interface and the concrete ModificationType are listed separately, and
                // because matching is exact, each has its own metadata.
                return Create_IModificationType(options);
            }

            if (type == typeof(global::TopDown.Biochemistry.Modification))
            {
                return Create_Modification(options);
            }

            if (type == typeof(global::TopDown.Biochemistry.Modification[]))
            {
                // Each array entry resolves its elements through the matching single-type entry,
                // here Modification.
                return Create_ModificationArray(options);
            }

            if (type == typeof(global::TopDown.Biochemistry.Modification[][]))
            {
                // The jagged form resolves in steps: the outer array through this entry, each
                // inner array through Modification[], and each element through Modification.
                return Create_ModificationArrayArray(options);
            }

            if (type == typeof(global::TopDown.Biochemistry.ModificationGroup))
            {
                // The single object and the array form of ModificationGroup are both listed, so
                // either can be requested directly.
                return Create_ModificationGroup(options);
            }

            if (type == typeof(global::TopDown.Biochemistry.ModificationGroup[]))
            {
                return Create_ModificationGroupArray(options);
            }

            if (type == typeof(global::TopDown.Biochemistry.ModificationSet))
            {
                return Create_ModificationSet(options);
            }

            if (type == typeof(global::TopDown.Biochemistry.ModificationSet[]))
            {
                return Create_ModificationSetArray(options);
            }

            if (type == typeof(global::TopDown.Biochemistry.ModificationType))
            {
                return Create_ModificationType(options);
            }

            if (type == typeof(global::TopDown.Digestion.CleavageInhibitor))
            {
                return Create_CleavageInhibitor(options);
            }

            if (type == typeof(global::TopDown.Digestion.CleavageRule))
            {
                return Create_CleavageRule(options);
            }

            if (type == typeof(global::TopDown.Digestion.CleavageRule[]))
            {
                return Create_CleavageRuleArray(options);
            }

            if (type == typeof(global::TopDown.Digestion.EnzymeCut))
            {
                return Create_EnzymeCut(options);
            }

            if (type == typeof(global::TopDown.ElementForJson))
            {
                return Create_ElementForJson(options);
            }

            if (type == typeof(global::TopDown.ElementForJson[]))
            {
                return Create_ElementForJsonArray(options);
            }

            if (type == typeof(global::TopDown.InMemoryCoreInformationProvider))
            {
                // The provider type itself is one of the supported types, so it can be requested
                // directly from this resolver.
                return Create_InMemoryCoreInformationProvider(options);
            }

            if (type == typeof(global::TopDown.IonPair))
            {
                return Create_IonPair(options);
            }

            if (type == typeof(global::TopDown.IsotopeForJson))
            {
                return Create_IsotopeForJson(options);
            }

            if (type == typeof(global::TopDown.IsotopeForJson[]))
            {
                return Create_IsotopeForJsonArray(options);
            }

            if (type == typeof(global::TopDown.MassSpectrometry.FragmentationMethod))
            {
                return Create_FragmentationMethod(options);
            }

            if (type == typeof(global::TopDown.MassSpectrometry.IonType))
            {
                return Create_IonType(options);
            }

            if (type == typeof(global::TopDown.MassSpectrometry.IonType[]))
            {
                // IonType, IonType[] and List<IonType> are matched separately; a collection of
                // IonType requested as any other collection type gets null.
                return Create_IonTypeArray(options);
            }

            if (type == typeof(global::TopDown.Residue))
            {
                // Residue has a [JsonConstructor] taking monoisotopicMass, averageMass, formula,
                // symbol and name, and System.Text.Json matches those parameters to the like-named
                // properties without regard to case.
                return Create_Residue(options);
            }

            if (type == typeof(global::TopDown.Residue[]))
            {
                return Create_ResidueArray(options);
            }

            if (type == typeof(global::TopDown.Tools.MassPair))
            {
                return Create_MassPair(options);
            }

            if (type == typeof(global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity))
            {
                // The last two domain entries come from the TopDownProteomics namespaces rather
                // than TopDown, but they are matched exactly like the rest.
                return Create_ModificationTerminalSpecificity(options);
            }

            if (type == typeof(global::TopDownProteomics.Proteomics.Terminus))
            {
                return Create_Terminus(options);
            }

            if (type == typeof(int))
            {
                // int and string close the list; like bool, char and double, they are resolved by
                // this context itself.
                return Create_Int32(options);
            }

            if (type == typeof(string))
            {
                return Create_String(options);
            }

            // Returning null means this resolver has no metadata for the type, so a caller that
            // uses only this context cannot read or write that type, and a resolver chain moves on
            // to its next member.
            return null;
        }

        /// <summary>
        /// Each name is encoded once, when the type is initialized, with the default encoder and
        /// kept as JsonEncodedText, so later uses can write or compare it without escaping it
        /// again.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Id = global::System.Text.Json.JsonEncodedText.Encode("Id");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Color = global::System.Text.Json.JsonEncodedText.Encode("Color");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Name = global::System.Text.Json.JsonEncodedText.Encode("Name");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModType = global::System.Text.Json.JsonEncodedText.Encode("ModType");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationType = global::System.Text.Json.JsonEncodedText.Encode("ModificationType");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationSetId = global::System.Text.Json.JsonEncodedText.Encode("ModificationSetId");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationId = global::System.Text.Json.JsonEncodedText.Encode("ModificationId");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Formula = global::System.Text.Json.JsonEncodedText.Encode("Formula");
        /// <summary>
        /// The strings match C# property names in exact spelling and casing; MonoisotopicMass,
        /// AverageMass, Formula, Symbol and Name are the names of Residue's five serialized
        /// properties.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_MonoisotopicMass = global::System.Text.Json.JsonEncodedText.Encode("MonoisotopicMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AverageMass = global::System.Text.Json.JsonEncodedText.Encode("AverageMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AllowedResidueSymbols = global::System.Text.Json.JsonEncodedText.Encode("AllowedResidueSymbols");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AllowedTermini = global::System.Text.Json.JsonEncodedText.Encode("AllowedTermini");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsSystemRole = global::System.Text.Json.JsonEncodedText.Encode("IsSystemRole");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Description = global::System.Text.Json.JsonEncodedText.Encode("Description");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_HomeUrl = global::System.Text.Json.JsonEncodedText.Encode("HomeUrl");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationUrl = global::System.Text.Json.JsonEncodedText.Encode("ModificationUrl");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_InhibitingSequence = global::System.Text.Json.JsonEncodedText.Encode("InhibitingSequence");
        /// <summary>
        /// Terminus is both a property name here and a type that GetTypeInfo resolves.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Terminus = global::System.Text.Json.JsonEncodedText.Encode("Terminus");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Title = global::System.Text.Json.JsonEncodedText.Encode("Title");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_EnzymeCuts = global::System.Text.Json.JsonEncodedText.Encode("EnzymeCuts");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_CleavageInhibitors = global::System.Text.Json.JsonEncodedText.Encode("CleavageInhibitors");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_MatchSequence = global::System.Text.Json.JsonEncodedText.Encode("MatchSequence");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Location = global::System.Text.Json.JsonEncodedText.Encode("Location");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AtomicNumber = global::System.Text.Json.JsonEncodedText.Encode("AtomicNumber");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Symbol = global::System.Text.Json.JsonEncodedText.Encode("Symbol");
        /// <summary>
        /// The JSON name keeps the ForJson suffix exactly as written.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsotopesForJson = global::System.Text.Json.JsonEncodedText.Encode("IsotopesForJson");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AminoAcids = global::System.Text.Json.JsonEncodedText.Encode("AminoAcids");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Elements = global::System.Text.Json.JsonEncodedText.Encode("Elements");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AllModifications = global::System.Text.Json.JsonEncodedText.Encode("AllModifications");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationGroups = global::System.Text.Json.JsonEncodedText.Encode("ModificationGroups");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationsByGroup = global::System.Text.Json.JsonEncodedText.Encode("ModificationsByGroup");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationSets = global::System.Text.Json.JsonEncodedText.Encode("ModificationSets");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IonTypes = global::System.Text.Json.JsonEncodedText.Encode("IonTypes");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FragmentationMethods = global::System.Text.Json.JsonEncodedText.Encode("FragmentationMethods");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IonTypesMap = global::System.Text.Json.JsonEncodedText.Encode("IonTypesMap");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_CleavageRules = global::System.Text.Json.JsonEncodedText.Encode("CleavageRules");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ElectronMass = global::System.Text.Json.JsonEncodedText.Encode("ElectronMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsotopeDifferenceMass = global::System.Text.Json.JsonEncodedText.Encode("IsotopeDifferenceMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_NeutronMass = global::System.Text.Json.JsonEncodedText.Encode("NeutronMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ProtonMass = global::System.Text.Json.JsonEncodedText.Encode("ProtonMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_HydrogenMass = global::System.Text.Json.JsonEncodedText.Encode("HydrogenMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_WaterMass = global::System.Text.Json.JsonEncodedText.Encode("WaterMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AtomicMass = global::System.Text.Json.JsonEncodedText.Encode("AtomicMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_NeutronCount = global::System.Text.Json.JsonEncodedText.Encode("NeutronCount");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_RelativeAbundance = global::System.Text.Json.JsonEncodedText.Encode("RelativeAbundance");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_PsiControlledVocabulary = global::System.Text.Json.JsonEncodedText.Encode("PsiControlledVocabulary");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShortName = global::System.Text.Json.JsonEncodedText.Encode("ShortName");
        /// <summary>
        /// IonPair is both a property name here and a type that GetTypeInfo resolves.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IonPair = global::System.Text.Json.JsonEncodedText.Encode("IonPair");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_MonoisotopicShift = global::System.Text.Json.JsonEncodedText.Encode("MonoisotopicShift");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AverageShift = global::System.Text.Json.JsonEncodedText.Encode("AverageShift");
        /// <summary>
        /// Four distinct keys follow; note Subtract, not Subtraction, in BaseSubtractFormula and
        /// CustomSubtractFormula, because property-name matching is case-sensitive and exact by
        /// default.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_BaseAdditionFormula = global::System.Text.Json.JsonEncodedText.Encode("BaseAdditionFormula");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_BaseSubtractFormula = global::System.Text.Json.JsonEncodedText.Encode("BaseSubtractFormula");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_CustomAdditionFormula = global::System.Text.Json.JsonEncodedText.Encode("CustomAdditionFormula");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_CustomSubtractFormula = global::System.Text.Json.JsonEncodedText.Encode("CustomSubtractFormula");
    }
}
#pragma warning restore CA1869 // Cache and reuse 'JsonSerializerOptions' instances
#pragma warning restore CA1508 // Avoid dead conditional code
#pragma warning restore CS0162 // Unreachable code
#pragma warning restore CS8765 // Nullability of type of parameter 'options' doesn't match overridden member (possibly because of nullability attributes).
#nullable restore annotations
