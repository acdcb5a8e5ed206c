/*
 * Holds amino acids, elements, modifications, modification groups and sets, ion types,
 * fragmentation methods, cleavage rules and common masses in memory, and answers the
 * ICoreInformationProvider queries from them. It is filled either by copying from another provider
 * or by System.Text.Json through the JSON constructor. Several collections are arrays indexed by a
 * key: residue letter, atomic number, modification id or group id. Slots with no entry stay null,
 * which the getters skip or report as not found. After deserialization, FixReferences must run
 * before use. It rebinds group members to the lookup tables and sets chemical formulas on residues
 * and modifications.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using TopDown.Biochemistry;
using TopDown.Digestion;
using TopDown.MassSpectrometry;
using TopDown.Tools;

namespace TopDown
{
    /// <summary>
    /// Provides amino acids, elements, modifications, ion types, fragmentation methods, cleavage rules and common masses held in memory.
    /// </summary>
    [Serializable]
    public class InMemoryCoreInformationProvider:
        ICoreInformationProvider
    {
        /// <summary>
        /// Array of 26 amino acids
        /// <list type="bullet">
        ///     <item>index order represents the letter code of the amino acid</item>
        /// </list>
        /// </summary>
        public Residue[] AminoAcids { get; }

        /// <summary>
        /// <p>Array of all elements, indexed by atomic number.</p>
        /// </summary>
        public ElementForJson[] Elements { get; }

        /// <summary>
        /// <p>Array of all modifications.</p>
        /// </summary>
        public Modification[] AllModifications { get; }

        /// <summary>
        /// <p>Array of Resid modifications.</p>
        /// </summary>
        [JsonIgnore]
        public Modification[] ResidModifications { get; }

        /// <summary>
        /// <p>Array of Psi-Mod modifications.</p>
        /// </summary>
        [JsonIgnore]
        public Modification[] PsiModModifications { get; }

        /// <summary>
        /// <p>Array of Unimod modifications.</p>
        /// </summary>
        [JsonIgnore]
        public Modification[] UnimodModifications { get; }

        /// <summary>
        /// <p>Dictionary of other modifications keyed by a tuple of the modification set id and modification id.</p>
        /// </summary>
        [JsonIgnore]
        public Dictionary<(string ModificationSetId, int ModificationId), Modification> OtherModifications { get; }

        /// <summary>
        /// <p>Array of all modification groups.</p>
        /// </summary>
        public ModificationGroup[] ModificationGroups { get; }

        /// <summary>
        /// <p>Array of arrays each containing the modifications of a group, indexed by group id</p>
        /// </summary>
        public Modification[][] ModificationsByGroup { get; }

        /// <summary>
        /// <p>An array containing all mod types.</p>
        /// </summary>
        public ModificationSet[] ModificationSets { get; }

        /// <summary>
        /// <p>Array of all ion types</p>
        /// </summary>
        public IonType[] IonTypes { get; }

        /// <summary>
        /// <p>Dictionary of all fragmentation methods.</p>
        /// </summary>
        public Dictionary<string, FragmentationMethod> FragmentationMethods { get; }

        /// <summary>
        /// <p>Dictionary of all ion types for each fragmentation method.</p>
        /// </summary>
        public Dictionary<string, List<IonType>> IonTypesMap { get; }

        /// <summary>
        /// <p>Array of all cleavage rules.</p>
        /// </summary>
        public CleavageRule[] CleavageRules { get; }

        /// <summary>
        /// <p>Electron mass.</p>
        /// </summary>
        public double ElectronMass { get; }

        /// <summary>
        /// <p>Isotope difference mass.</p>
        /// </summary>
        public double IsotopeDifferenceMass { get; }

        /// <summary>
        /// <p>Neutron mass.</p>
        /// </summary>
        public double NeutronMass { get; }

        /// <summary>
        /// <p>Proton mass.</p>
        /// </summary>
        public double ProtonMass { get; }

        /// <summary>
        /// <p>Atomic hydrogen mass.</p>
        /// </summary>
        public MassPair HydrogenMass { get; }

        /// <summary>
        /// <p>Water mass.</p>
        /// </summary>
        public MassPair WaterMass { get; }

        /// <summary>
        /// Copies every kind of data out of another provider into this class's concrete types.
        /// Modifications are loaded before modification groups because InitializeModificationGroups
        /// resolves each group member through this instance's GetModification, which reads the
        /// modification lookup arrays.
        /// </summary>
        public InMemoryCoreInformationProvider(ICoreInformationProvider informationProvider)
        {
            if (informationProvider is null)
            {
                throw new ArgumentNullException(nameof(informationProvider));
            }

            // Residues go in a 26-slot array addressed by letter, and elements go in an array
            // addressed by atomic number.
            AminoAcids = InitializeResidues(informationProvider);
            Elements = InitializeElements(informationProvider);

            (AllModifications, ResidModifications, PsiModModifications, UnimodModifications, OtherModifications) =
                InitializeModifications(informationProvider);

            (ModificationGroups, ModificationsByGroup) = InitializeModificationGroups(informationProvider);

            // Each set is wrapped in the concrete ModificationSet type so it can be serialized;
            // cleavage rules below are wrapped in the same way.
            ModificationSets = [.. informationProvider.GetModificationSets().Select(x => new ModificationSet(x))];

            (FragmentationMethods, IonTypesMap, IonTypes) = InitializeIonTypes(informationProvider);

            CleavageRules = [.. informationProvider.GetCleavageRules().Select(x => new CleavageRule(x))];

            (WaterMass, HydrogenMass, ProtonMass, ElectronMass, NeutronMass, IsotopeDifferenceMass) =
                InitializeCommonMasses(informationProvider);
        }

        /// <summary>
        /// Used by System.Text.Json, with one parameter per serialized property. The per-set
        /// modification lookups are marked JsonIgnore and are rebuilt here from allModifications.
        /// Chemical formulas and group references are not restored here; FixReferences does that
        /// afterwards.
        /// </summary>
        [JsonConstructor]
        public InMemoryCoreInformationProvider(
            Residue[] aminoAcids,
            ElementForJson[] elements,
            Modification[] allModifications,
            ModificationGroup[] modificationGroups,
            Modification[][] modificationsByGroup,
            ModificationSet[] modificationSets,
            IonType[] ionTypes,
            Dictionary<string, FragmentationMethod> fragmentationMethods,
            Dictionary<string, List<IonType>> ionTypesMap,
            CleavageRule[] cleavageRules,
            double electronMass,
            double isotopeDifferenceMass,
            double neutronMass,
            double protonMass,
            MassPair hydrogenMass,
            MassPair waterMass)
        {
            AminoAcids = aminoAcids ?? throw new ArgumentNullException(nameof(aminoAcids));

            Elements = elements ?? throw new ArgumentNullException(nameof(elements));

            AllModifications = allModifications ?? throw new ArgumentNullException(nameof(allModifications));
            (_, ResidModifications, PsiModModifications, UnimodModifications, OtherModifications) =
                InitializeModifications(allModifications);

            ModificationGroups = modificationGroups ?? throw new ArgumentNullException(nameof(modificationGroups));
            CheckForNulls(ModificationGroups, nameof(modificationGroups));

            ModificationsByGroup = modificationsByGroup ?? throw new ArgumentNullException(nameof(modificationsByGroup));

            ModificationSets = modificationSets ?? throw new ArgumentNullException(nameof(modificationSets));
            CheckForNulls(ModificationSets, nameof(modificationSets));

            IonTypes = ionTypes ?? throw new ArgumentNullException(nameof(ionTypes));
            CheckForNulls(IonTypes, nameof(ionTypes));

            FragmentationMethods = fragmentationMethods ?? throw new ArgumentNullException(nameof(fragmentationMethods));
            CheckForNulls(FragmentationMethods, nameof(fragmentationMethods));

            IonTypesMap = ionTypesMap ?? throw new ArgumentNullException(nameof(ionTypesMap));
            CheckForNulls(IonTypesMap, nameof(ionTypesMap));

            CleavageRules = cleavageRules ?? throw new ArgumentNullException(nameof(cleavageRules));
            CheckForNulls(CleavageRules, nameof(cleavageRules));

            // A mass of 0 is rejected, and 0 is what a double parameter receives when its property
            // is absent from the JSON. The same rule applies to the isotope difference, neutron
            // and proton masses.
            if (electronMass == 0)
            {
                throw new ArgumentException(nameof(electronMass));
            }
            ElectronMass = electronMass;

            if (isotopeDifferenceMass == 0)
            {
                throw new ArgumentException(nameof(isotopeDifferenceMass));
            }
            IsotopeDifferenceMass = isotopeDifferenceMass;

            if (neutronMass == 0)
            {
                throw new ArgumentException(nameof(neutronMass));
            }
            NeutronMass = neutronMass;

            if (protonMass == 0)
            {
                throw new ArgumentException(nameof(protonMass));
            }
            ProtonMass = protonMass;

            HydrogenMass = hydrogenMass ?? throw new ArgumentException(nameof(hydrogenMass));

            WaterMass = waterMass ?? throw new ArgumentNullException(nameof(waterMass));
        }

        /// <summary>
        /// Lazily yields only the occupied slots of an index-addressed array, so callers never see
        /// the null gaps.
        /// </summary>
        private IEnumerable<T> GetNotNullItems<T>(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                if (item is not null)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Throws on the first null element, naming the constructor argument it came from.
        /// </summary>
        private void CheckForNulls<T>(IEnumerable<T> nonNullableItems, string argumentName)
        {
            foreach (var value in nonNullableItems)
            {
                if (value is null)
                {
                    throw new ArgumentNullException(argumentName);
                }
            }
        }

        /// <summary>
        /// Places each residue at its letter offset from 'A'; for example, 'C' goes to index 2 and
        /// 'W' to index 22. Letters with no residue leave null slots. A symbol outside 'A' to 'Z'
        /// would fall outside the 26 slots and throw.
        /// </summary>
        private static Residue[] InitializeResidues(ICoreInformationProvider provider)
        {
            var residues = provider.GetResidues().Select(x => new Residue(x)).ToList();
            var aminoAcids = new Residue[26];

            foreach (Residue residue in residues)
            {
                aminoAcids[residue.Symbol - 'A'] = residue;
            }

            return aminoAcids;
        }

        private static ElementForJson[] InitializeElements(ICoreInformationProvider provider)
        {
            var elements = provider.GetElements().Select(x => new ElementForJson(x)).ToList();
            // The array is sized to the highest atomic number plus one, so with a highest number
            // of 92 the length is 93. Numbers that are absent, including 0, stay null. Max throws
            // if the provider returns no elements.
            var content = new ElementForJson[elements.Max(y => y.AtomicNumber) + 1];

            foreach (ElementForJson element in elements)
            {
                content[element.AtomicNumber] = element;
            }

            return content;
        }

        private static InfoProviderModifications InitializeModifications(ICoreInformationProvider provider)
        {
            return InitializeModifications([.. provider.GetModifications().Select(x => new Modification(x))]);
        }

        /// <summary>
        /// Splits modifications into three arrays indexed by modification id for the RESID, PSI-MOD
        /// and Unimod sets, plus a dictionary for all other sets. Each array has length equal to
        /// the highest id in its set plus one, so Unimod ids up to 1500 give 1501 slots. Max throws
        /// when a set has no modifications, so each of the three sets must have at least one entry.
        /// </summary>
        private static InfoProviderModifications InitializeModifications(Modification[] allModifications)
        {
            var resid = new Modification[allModifications.Where(x => x.ModificationSetId == "RESID").Max(y => y.ModificationId) + 1];
            var psiMod = new Modification[allModifications.Where(x => x.ModificationSetId == "PSI-MOD").Max(y => y.ModificationId) + 1];
            var unimod = new Modification[allModifications.Where(x => x.ModificationSetId == "Unimod").Max(y => y.ModificationId) + 1];
            var other = new Dictionary<(string ModificationSetId, int ModificationId), Modification>();

            foreach (Modification mod in allModifications)
            {
                if (mod.ModificationSetId == "RESID")
                {
                    resid[mod.ModificationId] = mod;
                }
                else if (mod.ModificationSetId == "PSI-MOD")
                {
                    psiMod[mod.ModificationId] = mod;
                }
                else if (mod.ModificationSetId == "Unimod")
                {
                    unimod[mod.ModificationId] = mod;
                }
                else
                {
                    // Add throws on a duplicate set and id pair. In the three arrays, a later
                    // duplicate silently overwrites the earlier one.
                    other.Add((mod.ModificationSetId, mod.ModificationId), mod);
                }
            }

            return new InfoProviderModifications(allModifications, resid, psiMod, unimod, other);
        }

        private InfoProviderModificationGroups InitializeModificationGroups(ICoreInformationProvider provider)
        {
            var modificationGroups = provider.GetModificationGroups().Select(x => new ModificationGroup(x)).ToArray();
            // The group array is sized to the highest group id plus one, and to zero when there
            // are no groups, because Max throws on an empty sequence. Group ids that are not used
            // leave null slots.
            var modificationsByGroup = new Modification[modificationGroups.Length > 0 ? modificationGroups.Max(x => x.Id) + 1 : 0][];

            foreach (ModificationGroup group in modificationGroups)
            {
                IEnumerable<IModification> groupMods = provider.GetModificationsByGroup(group);
                // Each member is resolved through GetModification, so the array holds the same
                // Modification instances as the lookup tables rather than the provider's objects.
                // A member that resolves to something other than Modification throws
                // InvalidCastException.
                modificationsByGroup[group.Id] = groupMods.Select(
                    x => GetModification(x) as Modification ??
                    throw new InvalidCastException($"Error converting mod {x.Name} to {typeof(Modification)}")
                ).ToArray();
            }

            return new InfoProviderModificationGroups(modificationGroups, modificationsByGroup);
        }

        private static InfoProviderFragmentationInfo InitializeIonTypes(ICoreInformationProvider provider)
        {
            // ToDictionary throws if two fragmentation methods, or two ion types, share an id.
            var fragmentationMethods = provider.GetFragmentationMethods().Select(x => new FragmentationMethod(x)).
                ToDictionary(x => x.Id);
            var ionTypes = provider.GetIonTypes().Select(x => new IonType(x)).ToDictionary(x => x.Id);

            var ionTypesMap = new Dictionary<string, List<IonType>>();

            foreach (var fragmentationKey in fragmentationMethods.Keys)
            {
                var ions = new List<IonType>();
                foreach (IIonType iontype in provider.GetIonTypesByFragmentationMethodId(fragmentationKey))
                {
                    // Reuses the IonType instance already created for that id, so the per-method
                    // lists and the IonTypes array share objects. An id that GetIonTypes does not
                    // return throws KeyNotFoundException.
                    ions.Add(ionTypes[iontype.Id]);
                }

                ionTypesMap.Add(fragmentationKey, ions);
            }

            return new InfoProviderFragmentationInfo(fragmentationMethods, ionTypesMap, ionTypes.Values.ToArray());
        }

        private InfoProviderCommonMasses InitializeCommonMasses(ICoreInformationProvider provider)
        {
            // Each MassPair is built with the monoisotopic mass first and the average mass second.
            MassPair water = new(provider.GetWaterMass(TopDownProteomics.Chemistry.MassType.Monoisotopic), provider.GetWaterMass(TopDownProteomics.Chemistry.MassType.Average));
            MassPair hydrogen = new(provider.GetHydrogenMass(TopDownProteomics.Chemistry.MassType.Monoisotopic), provider.GetHydrogenMass(TopDownProteomics.Chemistry.MassType.Average));
            var proton = provider.GetProtonMass();
            var electron = provider.GetElectronMass();
            var neutron = provider.GetNeutronMass();
            var isotopeDifference = provider.GetIsotopeDifferenceMass();
            return new InfoProviderCommonMasses(water, hydrogen, proton, electron, neutron, isotopeDifference);
        }

        /// <summary>
        /// Reads the whole embedded JSON resource into a string and deserializes it with the
        /// source-generated context. It then calls FixReferences, without which group members would
        /// not match the lookup tables and no chemical formulas would be set.
        /// </summary>
        public static ICoreInformationProvider CreateFromEmbedded()
        {
            var stream = GetEmbeddedStream();

            string json = new StreamReader(stream).ReadToEnd();
            
            var toRet = JsonSerializer.Deserialize(json, InMemoryCoreInformationProviderJsonContext.Default.InMemoryCoreInformationProvider);
            if (toRet == null)
            {
                throw new InvalidCastException("Error deserializing InMemoryCoreInformationProvider");
            }

            toRet.FixReferences();

            return toRet;
        }

        public static async Task<ICoreInformationProvider> CreateFromEmbeddedAsync()
        {
            var stream = GetEmbeddedStream();

            // Deserializes straight from the resource stream without first buffering it into a
            // string.
            InMemoryCoreInformationProvider? provider = await JsonSerializer.
                DeserializeAsync(stream, InMemoryCoreInformationProviderJsonContext.Default.InMemoryCoreInformationProvider);
            
            if (provider == null)
            {
                throw new InvalidCastException("Error deserializing InMemoryCoreInformationProvider");
            }

            provider.FixReferences();

            return provider;
        }

        /// <summary>
        /// Works the same as CreateFromEmbedded, but reads the JSON from a file path.
        /// </summary>
        public static ICoreInformationProvider CreateFromJson(string filePath)
        {
            string json = new StreamReader(File.OpenRead(filePath)).ReadToEnd();

            var toRet = JsonSerializer.Deserialize(json, InMemoryCoreInformationProviderJsonContext.Default.InMemoryCoreInformationProvider);
            if (toRet == null)
            {
                throw new InvalidCastException("Error deserializing InMemoryCoreInformationProvider");
            }

            toRet.FixReferences();

            return toRet;
        }

        private static Stream GetEmbeddedStream()
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly() ?? throw new TopDownException("Error retrieving executing assembly.");

            // Throws TopDownException when no resource with this manifest name is embedded in the
            // executing assembly.
            return asm.GetManifestResourceStream("TopDown.encodedInMemoryCoreInformationProvider.json") ?? throw new TopDownException("Retrieving stream from embedded JSON");
        }

        /// <summary>
        /// Replaces each group's deserialized members with the instances held in the set lookups,
        /// matched by set id and modification id, so both return the same objects. It then calls
        /// SetChemicalFormula with this provider on every residue and on every RESID, PSI-MOD and
        /// Unimod modification. The null-conditional calls step over the gaps in these
        /// index-addressed arrays.
        /// </summary>
        private void FixReferences()
        {
            foreach (ModificationGroup group in ModificationGroups)
            {
                IEnumerable<IModification> groupMods = GetModificationsByGroup(group);
                ModificationsByGroup[group.Id] = groupMods.Select(
                    x => GetModification(x.ModificationSetId, x.ModificationId) as Modification ??
                    throw new InvalidCastException($"Error casting info provider mods to {typeof(Modification)}")
                ).ToArray();
            }

            foreach (Residue residue in AminoAcids)
            {
                residue?.SetChemicalFormula(this);
            }

            foreach (Modification mod in ResidModifications)
            {
                mod?.SetChemicalFormula(this);
            }

            foreach (Modification mod in PsiModModifications)
            {
                mod?.SetChemicalFormula(this);
            }

            foreach (Modification mod in UnimodModifications)
            {
                mod?.SetChemicalFormula(this);
            }
        }

        public IEnumerable<TopDownProteomics.Chemistry.IElement> GetElements()
        {
            return GetNotNullItems(Elements);
        }

        public TopDownProteomics.Chemistry.IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null)
        {
            // For a fixed isotope, the plain element is fetched first by recursion and then passed
            // to CreateFixedIsotopeElement together with the isotope number.
            if (fixedIsotopeNumber != null)
            {
                return Tests.MockElementProvider.CreateFixedIsotopeElement(GetElement(atomicNumber), fixedIsotopeNumber.Value);
            }

            // Returns the element stored at this atomic number. An atomic number with a null slot
            // throws TopDownException; one beyond the array length throws from the indexer.
            return Elements[atomicNumber] ?? throw new TopDownException($"Element {atomicNumber} not found.");
        }

        public TopDownProteomics.Chemistry.IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null)
        {
            var symbolString = symbol.ToString();

            if (fixedIsotopeNumber != null)
            {
                return Tests.MockElementProvider.CreateFixedIsotopeElement(GetElement(symbolString), fixedIsotopeNumber.Value);
            }

            // Scans linearly and skips null gaps. Symbols are compared as strings, with exact
            // case.
            return Elements.First(a => a != null && symbolString == a.Symbol) ?? throw new TopDownException($"Element {symbolString} not found.");
        }

        public IEnumerable<TopDownProteomics.Biochemistry.IResidue> GetResidues()
        {
            return GetNotNullItems(AminoAcids);
        }

        public TopDownProteomics.Biochemistry.IResidue GetResidue(char symbol)
        {
            // Only 'A' to 'Z' are looked up; for example, 'K' reads index 10. Lowercase letters,
            // other characters and letters whose slot is empty all reach the TopDownException
            // below.
            if (char.IsAsciiLetterUpper(symbol))
            {
                var residue = AminoAcids[(int)symbol - (int)'A'];

                if (residue != null)
                {
                    return residue;
                }
            }

            throw new TopDownException("Unknown amino acid character: " + symbol);
        }

        public IEnumerable<IModification> GetModifications()
        {
            return GetNotNullItems(AllModifications);
        }

        public IModification GetModification(IModificationIdentifier modification)
        {
            // An identifier that already carries its modification returns that modification
            // directly; otherwise it is looked up by set id and modification id.
            if (modification.TryGetModification(out IModification? modif) && modif is not null)
            {
                return modif;
            }

            return GetModification(modification.ModificationSetId, modification.ModificationId);
        }

        /// <summary>
        /// Sends the three known sets to their arrays and every other set to the dictionary. A set
        /// and id pair found nowhere throws ArgumentException naming the set argument.
        /// </summary>
        private IModification GetModification(string modificationSetId, int id)
        {
            if (modificationSetId == "RESID")
            {
                return GetModification(ResidModifications, modificationSetId, id);
            }

            if (modificationSetId == "PSI-MOD")
            {
                return GetModification(PsiModModifications, modificationSetId, id);
            }

            if (modificationSetId == "Unimod")
            {
                return GetModification(UnimodModifications, modificationSetId, id);
            }

            var key = (modificationSetId, id);
            if (OtherModifications?.ContainsKey(key) ?? false)
            {
                return OtherModifications[key];
            }

            throw new ArgumentException(nameof(modificationSetId));
        }

        private Modification GetModification(Modification[] mods, string modificationSetId, int id)
        {
            // An id whose slot is empty throws ModificationNotFoundException. An id at or past the
            // array length throws IndexOutOfRangeException from the indexer instead.
            var modification = mods[id];
            if (modification != null)
            {
                return modification;
            }

            throw new ModificationNotFoundException(modificationSetId, id);
        }

        public IEnumerable<IModificationGroup> GetModificationGroups()
        {
            return ModificationGroups;
        }

        public IEnumerable<IModification> GetModificationsByGroup(IModificationGroup role)
        {
            // A group id inside the array but with no stored members gives an empty sequence
            // rather than null.
            var r = ModificationsByGroup[role.Id];
            return r ?? [];
        }

        public IEnumerable<IModificationSet> GetModificationSets()
        {
            return ModificationSets;
        }

        public IIonType GetIonType(IonPair pair, TopDownProteomics.Proteomics.Terminus terminus)
        {
            // Matches only plain ion types, those with no custom addition or subtraction formula.
            // SingleOrDefault throws if more than one such type has the same pair and terminus,
            // and a missing one ends in NotSupportedException.
            var ionType = IonTypes.SingleOrDefault(x => x.IonPair == pair && x.Terminus == terminus && string.IsNullOrEmpty(x.CustomAdditionFormula) && string.IsNullOrEmpty(x.CustomSubtractFormula));
            if (ionType == null)
            {
                throw new NotSupportedException("This ion type is not supported.");
            }

            return ionType;
        }

        public IEnumerable<IIonType> GetIonTypes()
        {
            return IonTypes;
        }

        public IFragmentationMethod GetFragmentationMethod(string id)
        {
            // An unknown id throws KeyNotFoundException; GetIonTypesByFragmentationMethodId below
            // does the same.
            return FragmentationMethods[id];
        }

        public IEnumerable<IFragmentationMethod> GetFragmentationMethods()
        {
            return FragmentationMethods.Values;
        }

        public IEnumerable<IIonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId)
        {
            return IonTypesMap[fragmentationMethodId];
        }

        public IEnumerable<ICleavageRule> GetCleavageRules()
        {
            return CleavageRules;
        }

        public double GetWaterMass(TopDownProteomics.Chemistry.MassType massType)
        {
            // MassPair picks the monoisotopic or average value according to massType.
            return WaterMass.GetMass(massType);
        }

        public double GetHydrogenMass(TopDownProteomics.Chemistry.MassType massType)
        {
            return HydrogenMass.GetMass(massType);
        }

        public double GetProtonMass()
        {
            return ProtonMass;
        }

        public double GetElectronMass()
        {
            return ElectronMass;
        }

        public double GetNeutronMass()
        {
            return NeutronMass;
        }

        public double GetIsotopeDifferenceMass()
        {
            return IsotopeDifferenceMass;
        }

        /// <summary>
        /// The positional records generate Deconstruct, which the constructors' tuple assignments
        /// use. The tuple order on each assignment must follow the parameter order here.
        /// InfoProviderCommonMasses holds four doubles in a row, so swapping two of them would
        /// compile and silently exchange the masses.
        /// </summary>
        private record InfoProviderModifications(
            Modification[] AllModifications,
            Modification[] ResidModifications,
            Modification[] PsiModModifications,
            Modification[] UnimodModifications,
            Dictionary<(string ModificationSetId, int ModificationId), Modification> OtherModifications);

        private record InfoProviderModificationGroups(
            ModificationGroup[] ModificationGroups,
            Modification[][] ModificationsByGroup);

        private record InfoProviderFragmentationInfo(
            Dictionary<string, FragmentationMethod> FragmentationMethods,
            Dictionary<string, List<IonType>> IonTypesMap,
            IonType[] IonTypes);

        private record InfoProviderCommonMasses(
            MassPair Water,
            MassPair Hydrogen,
            double Proton,
            double Electron,
            double Neutron,
            double IsotopeDifference);
    }
}
