using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NHibernate;
using TopDown.InstrumentData;
using TopDown.Chemistry;
using TopDown.Biochemistry;
using TopDown.Interfaces;
using TopDown.IO;
using TopDown.Tools;
using TopDown.Results;
using TopDown.Database.NHibernateEntities;
using TopDown.ResultReport;
using NHibernate.Criterion;
using TopDown.Database.ProteomicsDataSet;
using TopDown.Digestion;
using System.Collections.ObjectModel;
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using TopDown.Reporting;

namespace TopDown.Database
{
    using DetectionType = TopDown.InstrumentData.DetectionType;
    using IModification = TopDown.Biochemistry.IModification;
    using IElement = TopDownProteomics.Chemistry.IElement;
    using IIonType = TopDown.MassSpectrometry.IIonType;

	/// <summary>
	/// Result summary repository based on NHibernate.
	/// (Not intended to be thread-safe)
	/// </summary>
	public class NHibernateResultRepository : NHibernateRepositoryBase, IResultRepository, IExtendedInformationProvider, ICoreInformationRepository
	{
		#region Private Variables

		/// <summary>
		/// Underlying transaction
		/// </summary>
		private ITransaction _transaction;

		/// <summary>
		/// Bulk insert operation
		/// </summary>
		private BulkInsertOperation _bulkInsertOperation;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sessionFactory">SQL session factory</param>
		/// <param name="autoCreateTransaction">Whether or not to automatically create the transaction</param>
		internal NHibernateResultRepository(ISessionFactory sessionFactory, bool autoCreateTransaction = true)
			: base(sessionFactory, false)
		{
			// When false, the caller must call CreateTransaction before any write, or Commit will
			// fail on the null transaction.
			if (autoCreateTransaction)
				CreateTransaction();
		}

		#endregion

		#region Transaction/Bulk Operation functions

		/// <summary>
		/// Create the stateless transaction
		/// </summary>
		public sealed override void CreateTransaction()
		{
			// Calling this again while a transaction is active keeps it, so repeated calls never
			// open nested transactions on the stateless session; a committed one is replaced.
			if (_transaction == null || !_transaction.IsActive)
				_transaction = StatelessSession.BeginTransaction(IsolationLevel.ReadCommitted);
		}

		/// <summary>
		/// Commits the transaction
		/// </summary>
		public override void Commit()
		{
			// Commit requires a live transaction; committing twice, or after a rollback, ends here
			// rather than in the driver.
			if (_transaction.IsActive == false)
				throw new InvalidOperationException("Oops! We don't have an active transaction");

			// The cached bulk insert operation is dropped before committing, so the next bulk
			// insert after a commit starts with a fresh operation and none of the state gathered
			// for the committed batch.
			_bulkInsertOperation = null;
			_transaction.Commit();
			// The stateful Session (core information and enum rows) holds no transaction of its own:
			// its saves are written here.
			Session.Flush();
		}

		#endregion

		#region Load(?) methods

		/// <summary>
		/// Load <see cref="IResidue"/>s into the database
		/// </summary>
		/// <param name="aminoAcids">Enumerable of <see cref="IResidue"/>s</param>
		public void LoadAminoAcids(IEnumerable<IResidue> aminoAcids)
		{
			SaveEnumerable(aminoAcids);
		}

		/// <summary>
		/// Load <see cref="Modification"/>s into the database
		/// </summary>
		/// <param name="modifications">Enumerable of <see cref="IModification"/>s</param>
		public void LoadModifications(IEnumerable<Modification> modifications)
		{
			SaveEnumerable(modifications);
		}

		/// <summary>
		/// Load <see cref="Modification"/>s into the database
		/// </summary>
		/// <param name="modifications">Enumerable of <see cref="IModification"/>s</param>
		public void LoadModifications(params Modification[] modifications)
		{
			// The cast picks the enumerable overload; without it this call would resolve back to
			// itself.
			LoadModifications((IEnumerable<Modification>)modifications);
		}

		/// <summary>
		/// Load <see cref="ModificationSet"/> into the database
		/// </summary>
		/// <param name="modificationSet"><see cref="ModificationSet"/></param>
		public void LoadModificationSet(ModificationSet modificationSet)
		{
			Save(modificationSet);
		}

		/// <summary>
		/// Load <see cref="ModificationType"/> into the database
		/// </summary>
		/// <param name="modificationType"><see cref="ModificationType"/></param>
		public void LoadModificationType(ModificationType modificationType)
		{
			Save(modificationType);
		}

		/// <summary>
		/// Load <see cref="ModificationRelationship"/> into the database
		/// </summary>
		/// <param name="firstModification">First <see cref="IModification"/></param>
		/// <param name="secondModification">Second <see cref="IModification"/></param>
		/// <param name="relationshipType">Desired <see cref="ModificationRelationshipType"/></param>
		public void LoadModificationRelationship(Modification firstModification, Modification secondModification, ModificationRelationshipType relationshipType)
		{
			// The relationship is directional: the first modification is stored as
			// FirstModification and the second as SecondModification, and the lookups below query
			// both directions.
			var modificationRelationship = new ModificationRelationship(firstModification, secondModification, relationshipType);
			Save(modificationRelationship);
		}

		/// <summary>
		/// Load <see cref="ModificationRole"/>s into the database
		/// </summary>
		/// <param name="roles">Enumerable of <see cref="ModificationRole"/>s</param>
		public void LoadModificationRoles(IEnumerable<ModificationRole> roles)
		{
			SaveEnumerable(roles);
		}

		/// <summary>
		/// Load <see cref="CleavageRule"/>s
		/// </summary>
		/// <param name="cleavageRules">Enumerable of <see cref="CleavageRule"/></param>
		public void LoadCleavageRules(IEnumerable<CleavageRule> cleavageRules)
		{
			SaveEnumerable(cleavageRules);
		}

		/// <summary>
		/// Load IonTypes
		/// </summary>
		/// <param name="ionTypes">Enumerable of IonTypes</param>
		public void LoadIonTypes(IEnumerable<IonType> ionTypes)
		{
			SaveEnumerable(ionTypes);
		}

		/// <summary>
		/// Load FragmentationMethods
		/// </summary>
		/// <param name="fragmentationMethods">Enumerable of Fragmentation Methods</param>
		public void LoadFragmentationMethods(IEnumerable<FragmentationMethod> fragmentationMethods)
		{
			SaveEnumerable(fragmentationMethods);
		}

		/// <summary>
		/// Load an association between IonType and FragmentationMethod
		/// </summary>
		/// <param name="ionType">IonType</param>
		/// <param name="fragmentationMethod">Fragmentation Method</param>
		public void LoadIonTypeFragmentationMethodMapping(IonType ionType, FragmentationMethod fragmentationMethod)
		{
			var ionTypeFragmentationMethodPair = new IonTypeFragmentationMethodPair(ionType, fragmentationMethod);
			Save(ionTypeFragmentationMethodPair);
		}

		/// <summary>
		/// Load a pairing of modification and role
		/// </summary>
		/// <param name="modification">Modification</param>
		/// <param name="role">Role</param>
		public void LoadModificationRoleMap(Modification modification, ModificationRole role)
		{
			var pair = new ModificationRolePair(modification, role);
			// This pair goes through the stateful Session, not the stateless one, unlike most of
			// the other writes in this class.
			Session.Save(pair);
		}

		/// <summary>
		/// Load Taxonomy into the database
		/// </summary>
		/// <param name="taxons">taxons to load into the database</param>
		public void LoadTaxonomy(IEnumerable<Taxon> taxons)
		{
			SaveEnumerable(taxons);
		}

		/// <summary>
		/// Load a common mass into the database
		/// </summary>
		/// <param name="id">ID for this mass (e.g. proton)</param>
		/// <param name="monoisotopicMass">Monoisotopic Mass</param>
		/// <param name="averageMass">Average Mass</param>
		public void LoadCommonMass(string id, double monoisotopicMass, double averageMass)
		{
			var commonMass = new CommonMass(id, monoisotopicMass, averageMass);
			Save(commonMass);
		}

        /// <summary>
        /// Save the set of elements to the database
        /// </summary>
        /// <param name="elements">Set of elements to save</param>
        public void LoadElements(IEnumerable<IElement> elements)
        {
            foreach (var elt in elements)
            {
                // Each element is wrapped and gets a new isotope list, so the saved element holds
                // only the isotopes passed in here.
                var wrap = ElementNh.Wrap(elt);
                wrap.Isotopes = new List<IsotopeNh>();
                foreach (var iso in elt.Isotopes)
                {
                    // Each isotope wrapper is given its parent wrapper, so the parent link is in
                    // place before the element is saved.
                    wrap.Isotopes.Add(IsotopeNh.Wrap(iso, wrap));
                }

                // The element is saved once, after its isotope list is complete.
                Session.Save(wrap);
            }
        }

		/// <summary>
		/// Delete all of the modification role maps joined to this modification role
		/// </summary>
		/// <param name="modificationRoleId">Modification Role ID</param>
		public void DeleteModificationRoleMaps(int modificationRoleId)
		{
			// Every pair for the role is loaded and then deleted one at a time. A role with no
			// pairs deletes nothing.
			var pairs = Session.QueryOver<ModificationRolePair>().Where(x => x.ModificationRole.Id == modificationRoleId).List();
			foreach (var pair in pairs)
			{
				Session.Delete(pair);
			}
		}

		#endregion

		#region Get(/Load?) methods

		/// <summary>
		/// Get all of the <see cref="IResidue"/>s
		/// </summary>
		/// <returns>Enumerable of <see cref="IResidue"/>s</returns>
		public IEnumerable<IResidue> GetAminoAcids()
		{
			return GetEnumerable<AminoAcid>(null, null);
		}

        /// <summary>
        /// Get an amino acid defined by the given character
        /// </summary>
        /// <param name="symbol">Amino acid character</param>
        /// <returns>Amino acid</returns>
        public IResidue GetAminoAcid(char symbol)
        {
            // Amino acids are keyed by the character code of their symbol, so 'A' looks up key 65.
            // An unknown symbol gives null.
            return Session.Get<AminoAcid>((int) symbol);
        }

		/// <summary>
		/// Get all of the <see cref="IModification"/>s
		/// </summary>
		/// <returns>Enumerable of <see cref="IModification"/>s</returns>
		private IEnumerable<IModification> GetModifications()
		{
			return GetEnumerable<Modification>(null, null);
		}

		/// <summary>
		/// Get all of the <see cref="IModification"/>s for an <see cref="IResidue"/>
		/// </summary>
		/// <param name="aminoAcid"><see cref="IResidue"/></param>
		/// <returns>Enumerable of <see cref="IModification"/>s</returns>
		public IEnumerable<IModification> GetModificationsForAminoAcid(IResidue aminoAcid)
		{
			// This matches on the residue symbol stored in Origin. A residue with no modifications
			// gives an empty list.
			return Session.CreateCriteria(typeof(Modification))
						.Add(Restrictions.Eq("Origin", aminoAcid.Symbol))
						.List<Modification>();
		}

		#region Modification Relationship Functions

		/// <summary>
		/// Get the "equivalent modification"
		/// </summary>
		/// <param name="sourceModificationSetId">source modification set</param>
		/// <param name="sourceModificationId">source modification id</param>
		/// <param name="targetModificationSetId">target modification set</param>
		/// <returns>equivalent modification</returns>
		public IModification GetEquivalentModification(string sourceModificationSetId, int sourceModificationId, string targetModificationSetId)
		{
			// First direction: the source is the first member of a stored equivalence and the
			// target set holds the second.
			var modsInTarget = Session.QueryOver<ModificationRelationship>()
									.Where(x => x.FirstModification.ModificationSetId == sourceModificationSetId)
									.And(x => x.FirstModification.ModificationId == sourceModificationId)
									.And(x => x.SecondModification.ModificationSetId == targetModificationSetId)
									.And(x => x.RelationshipType == ModificationRelationshipType.EquivalentModification)
									.Select(x => x.SecondModification)
									.List<Modification>().FirstOrDefault();
			// A match in the first direction wins, and the reverse direction is only queried when
			// none is found.
			if (modsInTarget != null)
				return modsInTarget;

			// Maybe it's the other direction, so we can check that as well
			return Session.QueryOver<ModificationRelationship>()
						.Where(x => x.SecondModification.ModificationSetId == sourceModificationSetId)
						.And(x => x.SecondModification.ModificationId == sourceModificationId)
						.And(x => x.FirstModification.ModificationSetId == targetModificationSetId)
						.And(x => x.RelationshipType == ModificationRelationshipType.EquivalentModification)
						.Select(x => x.FirstModification)
						.List<Modification>().FirstOrDefault();
		}

		/// <summary>
		/// Get all of the "equivalent modifications" to the given modification in a given modification set
		/// </summary>
		/// <param name="modificationSetId">modification set</param>
		/// <param name="modificationId">modification</param>
		/// <returns>all modification equivalent to target</returns>
		public IEnumerable<IModification> GetEquivalentModifications(string modificationSetId, int modificationId)
		{
			// Only the forward direction is searched here, so equivalences stored with this
			// modification as the second member are not returned.
			return Session.QueryOver<ModificationRelationship>()
									.Where(x => x.FirstModification.ModificationSetId == modificationSetId)
									.And(x => x.FirstModification.ModificationId == modificationId)
									.And(x => x.RelationshipType == ModificationRelationshipType.EquivalentModification)
									.Select(x => x.SecondModification)
									.List<Modification>();
		}

		#endregion

		/// <summary>
		/// Get all of the <see cref="ModificationRole"/>s
		/// </summary>
		/// <returns>Enumerable of <see cref="ModificationRole"/>s</returns>
		public IEnumerable<ModificationRole> GetModificationRoles()
		{
			return GetEnumerable<ModificationRole>(null, null);
		}

		/// <summary>
		/// Get all of the modifications associated with this modification role
		/// </summary>
		/// <param name="role">Role</param>
		/// <returns>Enumerable of <see cref="IModification"/>s</returns>
		public IEnumerable<IModification> GetModificationsByRole(ModificationRole role)
		{
			// The role is passed as a one-element IN list, so this matches the pairs for exactly
			// that role.
			var result = Session.CreateCriteria(typeof(ModificationRolePair))
						.Add(Restrictions.In("ModificationRole", new[] { role }))
						.List<ModificationRolePair>();

			var wrappers = new List<Modification>();
			foreach (var individualResult in result)
			{
				// Only the modification side of each pair is returned, in the order the query
				// gives them.
				wrappers.Add(individualResult.Modification);
			}

			return wrappers;
		}

		/// <summary>
		/// Get all of the modification sets
		/// </summary>
		/// <returns>Modification sets</returns>
		public IEnumerable<ModificationSet> GetModificationSets()
		{
			return Session.QueryOver<ModificationSet>().List();
		}

		/// <summary>
		/// Get all of the <see cref="CleavageRule"/>s
		/// </summary>
		/// <returns>Enumerable of <see cref="CleavageRule"/>s</returns>
		public IEnumerable<CleavageRule> GetCleavageRules()
		{
			return GetEnumerable<CleavageRule>(null, null);
		}

		/// <summary>
		/// Get the ion type for the given pair and terminus
		/// </summary>
		/// <param name="pair">ion pair</param>
		/// <param name="terminus">terminus type</param>
		/// <returns>IonType</returns>
		public IonType GetIonType(IonPair pair, Terminus terminus)
		{
			// Only the plain ion type for the pair and terminus is returned: types with a custom
			// addition or subtraction formula are excluded. SingleOrDefault gives null when none
			// match and throws when more than one plain type matches.
			return Session.QueryOver<IonType>().Where(x =>
													x.IonPair == pair && x.Terminus == terminus
													&& x.CustomAdditionFormula == null
													&& x.CustomSubtractFormula == null).SingleOrDefault();
		}

		/// <summary>
		/// Get all of the <see cref="IonType"/>s
		/// </summary>
		/// <returns>Enumerable of <see cref="IonType"/>s</returns>
		public IEnumerable<IonType> GetIonTypes()
		{
			return GetEnumerable<IonType>(null, null);
		}

		/// <summary>
		/// Get the fragmentation method based on the ID string (i.e. "HCD")
		/// </summary>
		/// <param name="id">Fragmentation method ID</param>
		/// <returns>Fragmentation method</returns>
		public FragmentationMethod GetFragmentationMethod(string id)
		{
			// Null when the ID is unknown; the ID is the primary key, so at most one row matches.
			return Session.QueryOver<FragmentationMethod>().Where(x => x.Id == id).SingleOrDefault();
		}

		/// <summary>
		/// Get the fragmentation methods
		/// </summary>
		/// <returns>Enumerable of <see cref="FragmentationMethod"/></returns>
		public IEnumerable<FragmentationMethod> GetFragmentationMethods()
		{
			return GetEnumerable<FragmentationMethod>(null, null);
		}

		/// <summary>
		/// Get the ion types mapped to the given <see cref="FragmentationMethod"/>
		/// </summary>
		/// <param name="fragmentationMethodId">fragmentation method id</param>
		/// <returns>Enumerable of <see cref="IonType"/></returns>
		public IEnumerable<IonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId)
		{
			// The pairs are loaded first and then projected, so the list holds one ion type per
			// stored pair, with duplicates kept.
			return Session.CreateCriteria(typeof(IonTypeFragmentationMethodPair))
						.Add(Restrictions.Eq("FragmentationMethod.Id", fragmentationMethodId))
						.List<IonTypeFragmentationMethodPair>()
						.Select(pair => pair.IonType)
						.ToList();
		}

		/// <summary>
		/// Get the water mass
		/// </summary>
		/// <param name="massType">MassType</param>
		/// <returns>Water mass</returns>
		public Double GetWaterMass(MassType massType)
		{
			// The common mass IDs are fixed lowercase keys; they must match the IDs passed to
			// LoadCommonMass.
			var commonMass = Session.Get<CommonMass>("water");
			return GetMass(commonMass, massType);
		}

		/// <summary>
		/// Get the hydrogen mass
		/// </summary>
		/// <param name="massType">MassType</param>
		/// <returns>Hydrogen mass</returns>
		public Double GetHydrogenMass(MassType massType)
		{
			var commonMass = Session.Get<CommonMass>("hydrogen");
			return GetMass(commonMass, massType);
		}

		/// <summary>
		/// Get the proton mass
		/// </summary>
		/// <returns>Proton mass</returns>
		public Double GetProtonMass()
		{
			var commonMass = Session.Get<CommonMass>("proton");
			// Only the monoisotopic value is returned, whatever average mass was stored for the
			// proton.
			return commonMass.MonoisotopicMass;
		}

		/// <summary>
		/// Get the electron mass
		/// </summary>
		/// <returns>Electron mass</returns>
		public Double GetElectronMass()
		{
			var commonMass = Session.Get<CommonMass>("electron");
			return commonMass.MonoisotopicMass;
		}

		/// <summary>
		/// Get the neutron mass
		/// </summary>
		/// <returns>Neutron mass</returns>
		public Double GetNeutronMass()
		{
			var commonMass = Session.Get<CommonMass>("neutron");
			return commonMass.MonoisotopicMass;
		}

		/// <summary>
		/// Get the isotope mass difference
		/// </summary>
		/// <returns>Isotope mass difference</returns>
		public Double GetIsotopeDifferenceMass()
		{
			var commonMass = Session.Get<CommonMass>("isotope_difference");
			return commonMass.MonoisotopicMass;
		}

		/// <summary>
		/// Get the mass from the <see cref="CommonMass"/>
		/// </summary>
		/// <param name="commonMass"><see cref="CommonMass"/></param>
		/// <param name="massType">MassType</param>
		/// <returns><see cref="CommonMass"/>'s mass</returns>
		private double GetMass(CommonMass commonMass, MassType massType)
		{
			// Only Monoisotopic and Average are handled; any other MassType value throws.
			if (massType == MassType.Monoisotopic)
				return commonMass.MonoisotopicMass;
			if (massType == MassType.Average)
				return commonMass.AverageMass;
			throw new Exception("Unknown mass type.");
		}

		/// <summary>
		/// Get the element by its atomic number
		/// </summary>
		/// <param name="atomicNumber">count of protons</param>
		/// <returns>element</returns>
		public IElement GetElement(int atomicNumber)
		{
			var elt = Session.Get<ElementNh>(atomicNumber);
			// Map is called on the loaded entity, so an unknown atomic number fails here instead
			// of returning null.
			return elt.Map();
		}

		/// <summary>
		/// Get element from its computer-readable symbol (e.g. Hydrogen -> H)
		/// </summary>
		/// <param name="symbol">Computer-readable segment</param>
		/// <returns>element</returns>
		public IElement GetElement(string symbol)
		{
			// UniqueResult throws when more than one element shares the symbol.
			var elt = Session.CreateCriteria<ElementNh>()
				.Add(Restrictions.Eq("Symbol", symbol))
				.UniqueResult<ElementNh>();

			return elt.Map();
		}

		/// <summary>
		/// Get all of the elements in this repository
		/// </summary>
		/// <returns>Set of elements</returns>
		public IEnumerable<IElement> GetElements()
		{
			// The NHibernate wrappers are mapped to IElement lazily, as the result is enumerated.
			return GetEnumerable<ElementNh>(null, null).Select(x => x.Map());
		}

		/// <summary>
		/// Get Modification by PsiModId
		/// </summary>
		/// <param name="psiModId">PsiModId</param>
		/// <returns>Modification</returns>
		public IModification GetModificationByPsiModId(int psiModId)
		{
			// The PSI-MOD ID is used as the primary key of Modification.
			return Session.Get<Modification>(psiModId);
		}

		/// <summary>
		/// Get <see cref="Modification"/> by its Resid
		/// </summary>
		/// <param name="resid">Resid</param>
		/// <returns><see cref="Modification"/></returns>
		public IModification GetModificationByResid(int resid)
		{
			// Several modifications may share a Resid; ordering by Source makes the choice
			// repeatable, and First throws when no modification has that Resid.
			return Session.CreateCriteria(typeof(Modification))
						.Add(Restrictions.Eq("Resid", resid))
						.AddOrder(NHibernate.Criterion.Order.Asc("Source"))
						.List<Modification>().First();
		}

		/// <summary>
		/// Get an <see cref="IModification"/> from an <see cref="IModificationIdentifier"/>
		/// </summary>
		/// <param name="modification">Modification identifier</param>
		/// <returns>Modification</returns>
		public IModification GetModification(IModificationIdentifier modification)
		{
			return GetModification(modification.ModificationSetId, modification.ModificationId);
		}

		/// <summary>
		/// Get <see cref="IModification"/> by its minimal identifiers
		/// </summary>
		/// <param name="modificationSetId">ModificationId</param>
		/// <param name="id">Id</param>
		/// <returns><see cref="IModification"/></returns>
		public IModification GetModification(string modificationSetId, int id)
		{
			// A modification is identified by both its set and its ID, because IDs may repeat
			// across sets. Null when no match.
			return Session.QueryOver<Modification>().Where(x => x.ModificationSetId == modificationSetId).And(x => x.ModificationId == id).SingleOrDefault();
		}

		/// <summary>
		/// Get all of the <see cref="IModification"/>s
		/// </summary>
		/// <returns>Enumerable of <see cref="IModification"/>s</returns>
		IEnumerable<IModification> ICoreInformationProvider.GetModifications()
		{
			return GetModifications();
		}

		/// <summary>
		/// Get <see cref="IModification"/>s for an <see cref="IResidue"/>
		/// </summary>
		/// <param name="aa">Amino acid</param>
		/// <returns>Enumerable of <see cref="IModification"/></returns>
		IEnumerable<IModification> IExtendedInformationProvider.GetModificationsForAminoAcid(IResidue aa)
		{
			return GetModificationsForAminoAcid(aa);
		}

        /// <summary>
        /// Get relationships between modifications (equivalent modifications)
        /// </summary>
        /// <param name="modificationSetId">modification set</param>
        /// <param name="relationshipType">relationship type</param>
        /// <returns>relationships</returns>
        public IEnumerable<ModificationRelationship> GetModificationRelationships(string modificationSetId, ModificationRelationshipType relationshipType)
        {
            return
                Session.QueryOver<ModificationRelationship>()
                    .Where(x => x.FirstModification.ModificationSetId == modificationSetId)
                    .And(x => x.RelationshipType == ModificationRelationshipType.EquivalentModification)
                    .List();
        }

		/// <summary>
		/// Get a <see cref="IsoformModificationTypeOld.SNP"/> for an <see cref="IAminoAcid"/>
		/// </summary>
		/// <param name="symbol"><see cref="IAminoAcid"/> symbol</param>
		/// <returns><see cref="IsoformModificationTypeOld.SNP"/></returns>
		public IModification GetSnpModification(char symbol)
		{
			// UniqueResult throws if one residue has more than one SNP modification, and gives
			// null if it has none.
			return (IModification)Session.CreateCriteria(typeof(Modification))
										.Add(Restrictions.Eq("Origin", symbol))
										.Add(Restrictions.Eq("IsSnp", true))
										.UniqueResult();
		}

		/// <summary>
		/// Get a <see cref="IsoformModificationTypeOld.Removal"/> for an <see cref="IAminoAcid"/>
		/// </summary>
		/// <param name="symbol"><see cref="IAminoAcid"/> symbol</param>
		/// <returns><see cref="IsoformModificationTypeOld.Removal"/></returns>
		public IModification GetRemovalModification(char symbol)
		{
			// Same rule as for SNPs: at most one removal modification per residue origin.
			return (IModification)Session.CreateCriteria(typeof(Modification))
										.Add(Restrictions.Eq("Origin", symbol))
										.Add(Restrictions.Eq("IsRemoval", true))
										.UniqueResult();
		}

		#endregion

		#region Bulk Insert Operations

		/// <summary>
		/// Get the bulk insert operation
		/// </summary>
		/// <returns>Bulk insert operation</returns>
		private BulkInsertOperation GetBulkInsertOperation()
		{
			// The operation is created lazily and reused until Commit clears it, so the bulk
			// inserts between two commits share one operation.
			if (_bulkInsertOperation == null)
				_bulkInsertOperation = new BulkInsertOperation();
			return _bulkInsertOperation;
		}

		/// <summary>
		/// Bulk insert data file
		/// </summary>
		/// <remarks>This method doesn't handle associating scan headers to the data file</remarks>
		/// <param name="dataFile">Data file to insert</param>
		public void BulkInsertDataFile(DataFile dataFile)
		{
			var bulkInsert = GetBulkInsertOperation();
			bulkInsert.BulkInsertDataFile(StatelessSession, dataFile);
		}

		/// <summary>
		/// Bulk insert spectrum
		/// </summary>
		/// <remarks>This method doesn't handle associating spectrums to the search result</remarks>
		/// <param name="spectrum">Spectrum to insert</param>
		public void BulkInsertSpectrum(Spectrum spectrum)
		{
			var bulkInsert = GetBulkInsertOperation();
			// -1 is passed for the owning ID, so the spectrum is inserted without a link; linking
			// to a result is left to the caller.
			bulkInsert.BulkInsertSpectrumAux(StatelessSession, -1, spectrum);
		}

		/// <summary>
		/// Bulk insert score type
		/// </summary>
		/// <param name="scoreType">Score type</param>
		public void BulkInsertScoreType(IScoreType scoreType)
		{
			// Bulk inserting causes some problems with auto 
			// increment primary keys, so insert it directly

			var scoreTypeNh = ScoreTypeNh.Wrap(scoreType);
			// The stateless insert fills in the generated key on the wrapper.
			StatelessSession.Insert(scoreTypeNh);
			// The generated key is copied back to the caller's object, so later inserts that refer
			// to this score type carry the stored ID.
			scoreType.Id = scoreTypeNh.Id;
		}

		/// <summary>
		/// Bulk insert result set
		/// </summary>
		/// <param name="resultSet">Result set</param>
		/// <param name="wrappers">Result set hits</param>
		/// <param name="scoreTypes">Score types</param>
		/// <param name="decoyScores">Decoy scores</param>
		public void BulkInsertResultSet(IResultSet resultSet, IEnumerable<IMinimalHitWrapper> wrappers, IScoreType[] scoreTypes, IEnumerable<IDecoyScore> decoyScores)
		{
			// get the result set
			var resultSetNh = ResultSetNh.Wrap(resultSet);
			// The result set row is inserted first because every parameter, score type link, hit
			// and decoy score below refers to its key.
			StatelessSession.Insert(resultSetNh);

			// add the parameters
			foreach (var param in resultSet.Parameters)
			{
				StatelessSession.Insert(ResultParameterNh.Wrap(resultSetNh, param));
			}

			// add the score type associations (ResultSetToScoreType)
			for(int i = 0 ; i < scoreTypes.Length ; i++)
			{
				var scoreType = scoreTypes[i];
				// Exactly one score type gets IsDefault: the one whose position equals
				// DefaultScoreIndex. ScoreVisibilityFlags must hold at least as many entries as
				// scoreTypes.
				StatelessSession.Insert(ResultSetToScoreTypeNh.Wrap(resultSetNh, scoreType,
					((IResultSetSummary)resultSet).DefaultScoreIndex == i, ((IResultSetSummary)resultSet).ScoreVisibilityFlags[i]));
			}

			// bulk insert the underlying stuff
			foreach (var wrapper in wrappers)
			{
				// Each hit is inserted before its spectra, confidences, scores and ions, since
				// those rows need its generated key.
				var hit = MinimalHitWrapperNh.Wrap(wrapper, resultSetNh);
				StatelessSession.Insert(hit);

				// spectra
				foreach (var spectrum in wrapper.Spectra)
				{
					// Spectra are wrapped with -1 as the owning ID; only the hit-to-spectrum link
					// is written here.
					StatelessSession.Insert(MinimalHitToSpectrumNh.Wrap(hit, SpectrumNh.Wrap(spectrum, -1)));
				}

				// confidence estimates
				foreach (var confidence in wrapper.QualitativeConfidences)
				{
					// A confidence without a global q-value is stored as local; one carrying a
					// global q-value is stored as global.
					if (!ReportDatabaseCreatorUtility.IsGlobal(confidence))
					{
						StatelessSession.Insert(LocalQualitativeConfidenceNh.Wrap(confidence, hit));
					}
					else
					{
						StatelessSession.Insert(GlobalQualitativeConfidenceNh.Wrap(confidence, hit));
					}
				}

				// insert the minimal hit scores
				var scores = wrapper.MinimalHit.Scores;
				for (var j = 0; j < scores.Length; j++)
				{
					// Scores are matched to score types by position, so scores[j] belongs to
					// scoreTypes[j]. A hit may not carry more scores than there are score types.
					StatelessSession.Insert(MinimalHitScoreNh.Wrap(hit, scoreTypes[j], scores[j]));
				}

				// insert matching ions
				foreach (var ion in wrapper.MinimalHit.MatchingFragmentIons)
				{
					StatelessSession.Insert(MatchingIonNh.Wrap(ion, hit));
				}
			}

			// bulk insert decoy scores
			foreach (var score in decoyScores)
			{
				// Decoy scores hang off the result set, not off a hit, so they are written after
				// all hits.
				StatelessSession.Insert(DecoyScoreNh.Wrap(score, resultSetNh));
			}
		}

        /// <summary>
        /// Bulk insert chemical proteoform
        /// </summary>
        /// <param name="proteoform">Chemical proteoform</param>
        /// <remarks>This method doesn't handle mapping the proteoform to the result (hit)</remarks>
        public void BulkInsertChemicalProteoform(ChemicalProteoform proteoform)
        {
            var bulkInsert = GetBulkInsertOperation();
            bulkInsert.BulkInsertChemicalProteoform(StatelessSession, proteoform);
        }

		/// <summary>
		/// Bulk insert global FDR
		/// </summary>
		/// <remarks>
		/// This is a special case for legacy FDR records
		/// </remarks>
		/// <param name="confidence">Qualitative confidence record</param>
		/// <param name="hitId">Target hit ID</param>
		public void BulkInsertGlobalFdr(IQualitativeConfidence confidence, int hitId)
		{
			// Have to do this.  Dumb API could change in the future (make sure to check with each upgrade of NHib)
			var hit = MinimalHitWrapperNh.CreateDummy(hitId);
			// A placeholder hit carrying only the given ID stands in for the loaded hit, so the
			// confidence row points at an existing hit without reading it.
			StatelessSession.Insert(GlobalQualitativeConfidenceNh.Wrap(confidence, hit));
		}

		#endregion

		/// <summary>
		/// Get data files
		/// </summary>
		/// <returns>Data files</returns>
		public ICollection<DataFile> GetDataFiles()
		{
            // The inner join drops data files that have no scan headers; every returned file has
            // at least one header.
            return GetDataFilesAux(@"
select f.Id as DataFileId, 
  f.Creator, 
  f.CreationDate, 
  f.Name, 
  f.Description, 
  f.FilePath, 
  h.Id as ScanHeaderId,
  h.ScanIndex,
  h.RetentionTime,
  h.DetectionType,
  h.Level,
  h.FragmentationMz,
  h.FragmentationMethodId,
  h.FragmentationEnergy
from DataFile f
inner join ScanHeader h on h.DataFileId = f.Id;").ToList();
        }

        /// <summary>
        /// Get data files using a sql file
        /// </summary>
        /// <returns>Data files</returns>
        private IEnumerable<DataFile> GetDataFilesAux(string sql)
        {
            var files = new List<DataFile>();

            var connection = StatelessSession.Connection;
            // lastId starts at 0, so the first row with a nonzero data file ID always opens a new
            // file.
            var lastId = 0;
            DataFile file = null;
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var datafileId = reader[0].GetSafe(0);
                        // Rows are grouped into one DataFile per run of equal DataFileId; each
                        // change of ID closes the previous file and starts another.
                        if (lastId != datafileId)
                        {
                            // save last file
                            if (file != null)
                                files.Add(file);

                            // start new file
                            lastId = datafileId;
                            // File fields are read only from the first row of each run; later rows
                            // add scan headers only.
                            file = DataFile.CreateDummyDataFile(datafileId);
                            file.Creator = Convert.ToString(reader[1]);
                            file.CreationDate = Convert.ToDateTime(reader[2]);
                            file.Name = Convert.ToString(reader[3]);
                            file.Description = Convert.ToString(reader[4]);
                            file.FilePath = Convert.ToString(reader[5]);
                        }

                        // GetSafe supplies a default for null columns: 0 for the scan index and
                        // 0.0 for the retention time.
                        var scanIndex = reader[7].GetSafe(0);
                        var retentionTime = reader[8].GetSafe(0.0);
                        if (file != null)
                        {
                            var header = file.CreateAndAddScanHeader(scanIndex, retentionTime);
                            header.Id = reader[6].GetSafe(0);
                            // The detection type is stored as an integer and cast straight to the
                            // enum.
                            header.DetectionType = (DetectionType)reader[9].GetSafe(0);
                            header.Level = reader[10].GetSafe(0);
                            header.FragmentationMz = reader[11].GetSafe(0.0);
                            header.FragmentationMethodId = Convert.ToString(reader[12]);
                            header.FragmentationEnergy = reader[13].GetSafe(0.0);
                        }
                    }
                }
            }

            // The last file is never closed inside the loop, so it is added here. With no rows the
            // result is empty.
            if (file != null)
                files.Add(file);

            return files;
        }

        /// <summary>
        /// Get project categories
        /// </summary>
        /// <returns>Project categories</returns>
        public IEnumerable<ProjectCategory> GetProjectCategories()
        {
            return new List<ProjectCategory>();
        }

		/// <summary>
		/// Get the result summaries (all proteins; for all data files)
		/// </summary>
		/// <returns><see cref="SearchResultSummary"/></returns>
		public SearchResultSummary GetResultSummary(ICollection<int> dataFileIds, double falseDiscoveryRateCutoff, bool cutoffAtProteoformLevel)
		{
            // The FDR cutoff is always applied; the data file filter is only added when at least
            // one ID is given.
            string[] where = { "q.GlobalQvalue <= :fdrCutoff" };
            if (dataFileIds != null && dataFileIds.Count > 0)
            {
                // An empty ID collection means no data file filter, not a filter that matches
                // nothing.
                @where = new[]
                {
                    "h.DataFileId IN(:dataFileIds)",
                    "q.GlobalQvalue <= :fdrCutoff"
                };
            }
            string sql;

            if (cutoffAtProteoformLevel)
            {
                // Proteoform-level cutoff: q filters on proteoform confidences (level 1), while
                // the q-value reported and ordered on comes from the entry-level confidence (level
                // 3) in q2.
                sql = string.Format(@"
select e.Id,
  e.AccessionNumber as Accession, 
  e.UniprotId, 
  e.Description as Description, 
  min(q2.GlobalQValue) as GlobalQValue
from Entry e
inner join Isoform i on i.EntryId = e.Id
inner join BiologicalProteoform p on p.IsoformId = i.Id
inner join GlobalQualitativeConfidence q on q.ExternalId = p.Id AND q.AggregationLevel = 1
inner join GlobalQualitativeConfidence q2 on q2.ExternalId = e.Id AND q2.AggregationLevel = 3
inner join Hit h on h.Id = q.HitId
where {0}
group by e.Id
order by q2.GlobalQvalue;", string.Join(" AND ", where));
            }
            else
            {
                // Entry-level cutoff: the same entry-level confidence (level 3) is used both for
                // the filter and for the reported minimum q-value.
                sql = string.Format(@"
select e.Id,
  e.AccessionNumber as Accession, 
  e.UniprotId, 
  e.Description as Description, 
  min(q.GlobalQValue) as GlobalQValue
from Entry e
inner join GlobalQualitativeConfidence q on q.ExternalId = e.Id AND q.AggregationLevel = 3
inner join Hit h on h.Id = q.HitId
where {0}
group by e.Id
order by q.GlobalQvalue;", string.Join(" AND ", where));
            }

            // The scalar aliases must match the ProteinEntryResultInfo property names so that
            // AliasToBean can fill them.
            var query = StatelessSession.CreateSQLQuery(sql)
                .AddScalar("Id", NHibernateUtil.Int32)
                .AddScalar("Accession", NHibernateUtil.String)
                .AddScalar("UniprotId", NHibernateUtil.String)
                .AddScalar("Description", NHibernateUtil.String)
                .AddScalar("GlobalQValue", NHibernateUtil.Double)
                .SetDouble("fdrCutoff", falseDiscoveryRateCutoff);

            // The list parameter is only bound when the IN clause was added; the condition here
            // must stay the same as the one that built the where clause.
            if(dataFileIds != null && dataFileIds.Count > 0)
                query = query.SetParameterList("dataFileIds", dataFileIds);

            var result = query
                .SetResultTransformer(NHibernate.Transform.Transformers.AliasToBean(typeof(ProteinEntryResultInfo)))
                .List<ProteinEntryResultInfo>();

			return new SearchResultSummary(result);
		}

		/// <summary>
		/// Get isoform result summaries
		/// </summary>
		/// <returns>enumerable of <see cref="IsoformResultInfo"/></returns>
		public IEnumerable<IsoformResultInfo> GetIsoformResultSummary(ICollection<int> dataFileIds, int proteinEntryId, double falseDiscoveryRateCutoff, bool cutoffAtProteoformLevel)
		{
            string[] where = { "q.GlobalQvalue <= :fdrCutoff" };
            if (dataFileIds != null && dataFileIds.Count > 0)
            {
                @where = new[]
                {
                    "h.DataFileId IN(:dataFileIds)",
                    "q.GlobalQvalue <= :fdrCutoff"
                };
            }
            string sql;

            if (cutoffAtProteoformLevel)
            {
                // Proteoform-level cutoff: filtered on proteoform confidences (level 1); the
                // reported q-value is the isoform-level one (level 2), and ifnull turns a missing
                // value into 1.
                sql = string.Format(
                    @"
select i.Id as IsoformId,
  i.AccessionNumber,
  i.Sequence,
  ifnull(q2.GlobalQvalue, 1) as GlobalQValue,
  i.Description,
  i.EntryId
from Isoform i
inner join GlobalQualitativeConfidence q on q.ExternalId = p.Id AND q.AggregationLevel = 1
inner join GlobalQualitativeConfidence q2 on q2.ExternalId = i.Id AND q2.AggregationLevel = 2
inner join BiologicalProteoform p on p.IsoformId = i.Id
inner join Hit h on h.ChemicalProteoformId = p.ChemicalProteoformId
where i.EntryId = :proteinEntryId 
  and {0}
group by i.Id
order by GlobalQvalue;",
                    String.Join(" AND ", where)
                    );
            }
            else
            {
                // Isoform-level cutoff: isoform confidences (level 2) give both the filter and the
                // reported q-value.
                sql = string.Format(
                    @"
select i.Id as IsoformId,
  i.AccessionNumber,
  i.Sequence,
  ifnull(q.GlobalQvalue, 1) as GlobalQValue,
  i.Description,
  i.EntryId
from Isoform i
inner join GlobalQualitativeConfidence q on q.ExternalId = i.Id AND q.AggregationLevel = 2
inner join Hit h on h.Id = q.HitId
where i.EntryId = :proteinEntryId 
  and {0}
group by i.Id
order by GlobalQvalue;",
                    String.Join(" AND ", where)
                    );
            }

            var query = StatelessSession.CreateSQLQuery(sql)
                .AddScalar("IsoformId", NHibernateUtil.Int32)
                .AddScalar("AccessionNumber", NHibernateUtil.String)
                .AddScalar("Sequence", NHibernateUtil.String)
                .AddScalar("GlobalQValue", NHibernateUtil.Double)
                .AddScalar("Description", NHibernateUtil.String)
                .AddScalar("EntryId", NHibernateUtil.Int32)
                .SetInt32("proteinEntryId", proteinEntryId)
                .SetDouble("fdrCutoff", falseDiscoveryRateCutoff);

            // Bound only when the IN clause was added, by the same test as above.
            if (dataFileIds != null && dataFileIds.Count > 0)
                query = query.SetParameterList("dataFileIds", dataFileIds);

            var result = query
                .SetResultTransformer(NHibernate.Transform.Transformers.AliasToBean(typeof(IsoformResultInfo)))
				.List<IsoformResultInfo>();

			return result;
		}

		/// <summary>
		/// Get proteoform result summaries
		/// </summary>
		/// <returns>enumerable of <see cref="ProteoformResultInfo"/></returns>
		public IEnumerable<ProteoformResultInfo> GetProteoformResultSummary(ICollection<int> dataFileIds, int isoformId, double falseDiscoveryRateCutoff)
		{
            // One row per biological proteoform of the isoform, keeping those with a
            // proteoform-level q-value (level 1) at or under the cutoff. Null start and end
            // indexes come back as 0.
            const string sql = @"
select bio.Id as ProteoformId, 
       min(q.GlobalQvalue) as GlobalQvalue, 
       ifnull(bio.StartIndex, 0) as StartIndex, 
       ifnull(bio.EndIndex, 0) as EndIndex,
       p.Sequence, 
       p.ModificationHash as HashCode, 
       p.NTerminalModificationId, 
       p.CTerminalModificationId, 
       h.Id as HitId,
       p.MonoisotopicMass as TheoreticalMonoisotopicMass,
       h.ObservedPrecursorMass as ObservedMonoisotopicMass,
       f.Id as DataFileId,
       f.Name as DataFileName,
       f.FilePath as DataFilePath
from Hit h
inner join DataFile f on f.Id = h.DataFileId
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
inner join GlobalQualitativeConfidence q on q.HitId = h.Id AND q.AggregationLevel = 1
inner join BiologicalProteoform bio on bio.Id = q.ExternalId
where bio.IsoformId = :isoformId AND q.GlobalQvalue <= :fdrCutoff
group by bio.Id
order by GlobalQvalue;";

			var results = StatelessSession.CreateSQLQuery(sql)
				.AddScalar("ProteoformId", NHibernateUtil.Int32)
				.AddScalar("GlobalQValue", NHibernateUtil.Double)
				.AddScalar("StartIndex", NHibernateUtil.Int32)
				.AddScalar("EndIndex", NHibernateUtil.Int32)
				.AddScalar("Sequence", NHibernateUtil.String)
				.AddScalar("HashCode", NHibernateUtil.String)
				.AddScalar("NTerminalModificationId", NHibernateUtil.Int32)
				.AddScalar("CTerminalModificationId", NHibernateUtil.Int32)
				.AddScalar("HitId", NHibernateUtil.Int32)
				.AddScalar("TheoreticalMonoisotopicMass", NHibernateUtil.Double)
				.AddScalar("ObservedMonoisotopicMass", NHibernateUtil.Double)
                .AddScalar("DataFileId", NHibernateUtil.Int32)
                .AddScalar("DataFileName", NHibernateUtil.String)
                .AddScalar("DataFilePath", NHibernateUtil.String)
				.SetInt32("isoformId", isoformId)
				.SetDouble("fdrCutoff", falseDiscoveryRateCutoff)
				.SetResultTransformer(NHibernate.Transform.Transformers.AliasToBean(typeof(ProteoformResultInfo)))
				.List<ProteoformResultInfo>();

			// Ions and scores are loaded for the whole isoform in one query each and then looked
			// up by hit ID, rather than queried per result.
			var fragmentIonMap = GetFragmentIonMap(isoformId);
			var scoreMap = GetScoreMapByIsoform(isoformId);

			AnnotateProteoformResults(results, fragmentIonMap, scoreMap);

			return results;
		}

		/// <summary>
		/// Annotate proteoform results with more information from the database
		/// </summary>
		/// <param name="results">proteoform results</param>
		/// <param name="ionMap">hit id => ion map</param>
		/// <param name="scoreMap">hit id => score</param>
		private void AnnotateProteoformResults(IEnumerable<ProteoformResultInfo> results,
			Dictionary<int, ICollection<IMatchingIon>> ionMap,
			Dictionary<int, double[]> scoreMap)
		{
            foreach (var individualResult in results)
            {
                // A hit with no stored ions is missing from ionMap and gets an empty ion list.
                individualResult.MatchingFragmentIons = new ObservableCollection<IMatchingIon>(ionMap.TryGetValue(individualResult.HitId, out var ions) ? ions : new List<IMatchingIon>());
                // Difference is theoretical minus observed: 10000.5 theoretical and 10000.0
                // observed give 0.5 Da.
                individualResult.MassDifferenceDaltons = individualResult.TheoreticalMonoisotopicMass - individualResult.ObservedMonoisotopicMass;
                // A null observed precursor mass marks a result with no precursor.
                individualResult.HasPrecursor = individualResult.ObservedMonoisotopicMass != null;
            }
		}

		/// <summary>
		/// Just calculates the fragment matches manually because the data base
		/// doesn't cache the information like it should.
		/// </summary>
		/// <param name="isoformId">target isoform</param>
		/// <returns>hit id => set<ion matches></returns>
		private Dictionary<int, ICollection<MatchedTheoreticalFragment>> GetIonMatchesByFragmentCoverage(int isoformId)
		{
			var result = new Dictionary<int, ICollection<MatchedTheoreticalFragment>>();

			// load in the ion types
			var ionTypes = GetIonTypes().ToDictionary(x => x.Id);

			const string sql = @"
select ion.HitId,
  ion.IonTypeId,
  ion.ObservedMz,
  ion.TheoreticalMz,
  ion.Charge,
  ion.IonNumber,
  ion.CleavageSiteIndex 
from BiologicalProteoform bio
inner join Hit h on h.ChemicalProteoformId = bio.ChemicalProteoformId
inner join MatchingIon ion on ion.HitId = h.Id
where bio.IsoformId = :isoformId
order by ion.HitId, ion.IonTypeId, ion.CleavageSiteIndex;";

			var query = StatelessSession.CreateSQLQuery(sql)
				.SetInt32("isoformId", isoformId);

			// Rows arrive ordered by hit, ion type and cleavage site, so equal fragment names come
			// in runs; each run becomes one fragment with one match per row.
			MatchedTheoreticalFragment fragment = null;
			foreach(var row in query.List())
			{
				var hitId = ((IList<object>)row)[0].GetSafe(0);
				if (!result.ContainsKey(hitId))
					result.Add(hitId, new List<MatchedTheoreticalFragment>());

				var ionTypeName = ((IList<object>)row)[1] as string;
				var ionTypeNumber = ((IList<object>)row)[5].GetSafe(0);
				var charge = ((IList<object>) row)[4].GetSafe(0);
				var theoreticalMz = ((IList<object>) row)[3].GetSafe(0.0);
			    var observedMz = ((IList<object>) row)[2].GetSafe(0.0);
				// Both m/z values are converted to masses using the row's charge before the error
				// is taken, so the error is in mass, not m/z.
				var theoreticalMass = theoreticalMz.ConvertMzToMass(charge);
				var observedMass = observedMz.ConvertMzToMass(charge);
				var massError = Utility.GetMassDifference(theoreticalMass, observedMass);

				// The fragment name is the ion type name followed by the ion number, so type "b"
				// with number 12 gives "b12".
				var fragName = ionTypeName + ionTypeNumber;
                // A fragment is reused only while consecutive rows keep its name; a name seen
                // again after another name starts a new fragment.
                if (fragment == null || fragment.Name != fragName)
                {
                    fragment = new MatchedTheoreticalFragment(fragName, ionTypes[ionTypeName])
                    {
                        IonNumber = ionTypeNumber,
                        CleavageSiteIndex = ((IList<object>) row)[6].GetSafe(0),
                        TheoreticalMass = theoreticalMass
                    };

                    result[hitId].Add(fragment);
                }

                var chargedMonoisotopicMass = new NeutralMass
                {
                    MassType = MassType.Monoisotopic,
                    Mass = observedMass
                };
				// Every row adds its own observed mass and error to the current fragment, with 0.0
				// passed as the last argument.
				fragment.CreateAndAddMatch(Search.InferredMassFromSummary.Create(chargedMonoisotopicMass), massError.Difference, massError.DifferencePpm, 0.0);
			}

			return result;
		}

		/// <summary>
		/// Get the hit id => matching fragment ions for this proteoform
		/// </summary>
		/// <param name="isoformId">target proteoform</param>
		/// <returns>hit id => matching fragment ions</returns>
		private Dictionary<int, ICollection<IMatchingIon>> GetFragmentIonMap(int isoformId)
		{
			var collection = new Dictionary<int, ICollection<IMatchingIon>>();

			// load in the ion types
			var ionTypes = GetIonTypes().ToDictionary(x => x.Id);

			// The isoform ID is an int, so it is formatted straight into the SQL text.
			var sql = string.Format(@"
select ion.HitId,
  ion.IonTypeId,
  ion.ObservedMz,
  ion.TheoreticalMz,
  ion.Charge,
  ion.IonNumber,
  ion.CleavageSiteIndex 
from BiologicalProteoform bio
inner join Hit h on h.ChemicalProteoformId = bio.ChemicalProteoformId
inner join MatchingIon ion on ion.HitId = h.Id
where bio.IsoformId = {0}
order by ion.HitId, ion.IonTypeId, ion.CleavageSiteIndex;", isoformId);

		    using (var cmd = StatelessSession.Connection.CreateCommand())
		    {
                cmd.CommandText = sql;
                // The reader is read directly rather than through NHibernate; columns are taken by
                // position, so the select order must stay as written.
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var hitId = reader[0].GetSafe(0);
                        var ionTypeName = reader[1] as string;

                        // A hit gets a list when its first ion is read; hits with no ions never
                        // appear in the map.
                        if (!collection.ContainsKey(hitId))
                            collection.Add(hitId, new List<IMatchingIon>());

                        collection[hitId].Add(new MatchingIon(ionTypeName, reader[2].GetSafe(0.0), reader[3].GetSafe(0.0), reader[4].GetSafe(0), reader[5].GetSafe(0), reader[6].GetSafe(0), false, null)
                        {
                            IonType = ionTypes[ionTypeName]
                        });
                    }
                }
		    }

			return collection;
		}

		/// <summary>
		/// Builds hit ID to scores for the isoform's proteoform-level hits, filling an array of at
		/// least four slots per hit in score type order.
		/// </summary>
		private Dictionary<int, double[]> GetScoreMapByIsoform(int isoformId)
		{
			var map = new Dictionary<int, double[]>();
			const string sql = @"
select s.HitId,
       s.Value
from BiologicalProteoform p
inner join GlobalQualitativeConfidence q on q.ExternalId = p.Id and q.AggregationLevel = 1
inner join HitScore s on s.HitId = q.HitId
where p.IsoformId = :isoformId
order by s.HitId, s.ScoreTypeId;";

			var query = StatelessSession.CreateSQLQuery(sql)
				.AddScalar("HitId", NHibernateUtil.Int32)
				.AddScalar("Value", NHibernateUtil.Double)
				.SetInt32("isoformId", isoformId);

			var scoreIndex = 0;
			foreach (var row in query.List())
			{
				var cells = (IList<object>) row;
				var hitId = cells[0].GetSafe(0);
				if (!map.ContainsKey(hitId))
				{
					// The slot index restarts at 0 whenever a new hit ID is seen; the rows are
					// ordered by hit, so each hit's rows come together and are counted from slot 0.
					map.Add(hitId, new double[4]);
					scoreIndex = 0;
				}

				// A hit with more scores than slots gets its array grown by one.
				var scores = map[hitId];
				if (scoreIndex == scores.Length)
					Array.Resize(ref scores, scoreIndex + 1);
				// The value is unboxed straight to double, which relies on the scalar being
				// declared as Double above.
				scores[scoreIndex++] = (double)cells[1];
				map[hitId] = scores;
			}

			return map;
		}

        /// <summary>
        /// Get proteoform result summaries
        /// </summary>
        /// <returns>enumerable of <see cref="ProteoformResultInfo"/></returns>
        public IEnumerable<ProteoformMinimalInfo> GetProteoformSummaries(int proteoformId, double falseDiscoveryRateCutoff)
        {
            // Lists every hit that backs one biological proteoform, using the confidence rows at
            // aggregation level 0; the FDR cutoff parameter is not used by this query.
            const string sql = @"
select p.Id as ProteoformId,
       h.Id as HitId,
       q2.GlobalQvalue, 
       f.Id as DataFileId,
       f.Name as DataFileName,
       f.FilePath as DataFilePath
from BiologicalProteoform p
inner join GlobalQualitativeConfidence q2 on q2.ExternalId = p.Id AND q2.AggregationLevel = 0
inner join Hit h on h.Id = q2.HitId
inner join DataFile f on f.Id = h.DataFileId
where p.Id = :proteoformId
order by q2.GlobalQvalue;";

            var results = StatelessSession.CreateSQLQuery(sql)
                .AddScalar("ProteoformId", NHibernateUtil.Int32)
                .AddScalar("HitId", NHibernateUtil.Int32)
                .AddScalar("GlobalQValue", NHibernateUtil.Double)
                .AddScalar("DataFileId", NHibernateUtil.Int32)
                .AddScalar("DataFileName", NHibernateUtil.String)
                .AddScalar("DataFilePath", NHibernateUtil.String)
                .SetInt32("proteoformId", proteoformId)
                .SetResultTransformer(NHibernate.Transform.Transformers.AliasToBean(typeof(ProteoformMinimalInfo)))
                .List<ProteoformMinimalInfo>();

            return results;
        }

        /// <summary>
        /// The same fill as the isoform score map, limited to one proteoform at aggregation
        /// level 0.
        /// </summary>
        private Dictionary<int, double[]> GetScoreMapByProteoform(int proteoformId)
        {
            var map = new Dictionary<int, double[]>();
            const string sql = @"
select s.HitId,
       s.Value
from BiologicalProteoform p
inner join GlobalQualitativeConfidence q on q.ExternalId = p.Id and q.AggregationLevel = 0
inner join HitScore s on s.HitId = q.HitId
where p.Id = :proteoformId
order by s.HitId, s.ScoreTypeId;";

            var query = StatelessSession.CreateSQLQuery(sql)
                .AddScalar("HitId", NHibernateUtil.Int32)
                .AddScalar("Value", NHibernateUtil.Double)
                .SetInt32("proteoformId", proteoformId);

            var scoreIndex = 0;
            foreach (var row in query.List())
            {
                var cells = (IList<object>)row;
                var hitId = cells[0].GetSafe(0);
                if (!map.ContainsKey(hitId))
                {
                    map.Add(hitId, new double[4]);
                    scoreIndex = 0;
                }

                var scores = map[hitId];
                if (scoreIndex == scores.Length)
                    Array.Resize(ref scores, scoreIndex + 1);
                scores[scoreIndex++] = (double)cells[1];
                map[hitId] = scores;
            }

            return map;
        }

        /// <summary>
        /// Get proteoform result by hit id
        /// </summary>
        /// <param name="hitId">target hit</param>
        /// <returns>proteoform result</returns>
        public ProteoformResultInfo GetProteoformResult(int hitId)
        {
            // The left outer join keeps the hit when no biological proteoform matches the
            // confidence; its start and end indexes then come back as 0.
            const string sql = @"
select p.Id as ProteoformId, 
       q.GlobalQvalue, 
       ifnull(bio.StartIndex, 0) as StartIndex, 
       ifnull(bio.EndIndex, 0) as EndIndex,
       p.Sequence, 
       p.ModificationHash as HashCode, 
       p.NTerminalModificationId, 
       p.CTerminalModificationId, 
       h.Id as HitId,
       p.MonoisotopicMass as TheoreticalMonoisotopicMass,
       h.ObservedPrecursorMass as ObservedMonoisotopicMass,
       f.Id as DataFileId,
       f.Name as DataFileName,
       f.FilePath as DataFilePath
from Hit h
inner join DataFile f on f.Id = h.DataFileId
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
inner join GlobalQualitativeConfidence q on q.HitId = h.Id AND q.AggregationLevel = 0
left outer join BiologicalProteoform bio on bio.Id = q.ExternalId
where h.Id = :hitId";

            var results = StatelessSession.CreateSQLQuery(sql)
                .AddScalar("ProteoformId", NHibernateUtil.Int32)
                .AddScalar("GlobalQValue", NHibernateUtil.Double)
                .AddScalar("StartIndex", NHibernateUtil.Int32)
                .AddScalar("EndIndex", NHibernateUtil.Int32)
                .AddScalar("Sequence", NHibernateUtil.String)
                .AddScalar("HashCode", NHibernateUtil.String)
                .AddScalar("NTerminalModificationId", NHibernateUtil.Int32)
                .AddScalar("CTerminalModificationId", NHibernateUtil.Int32)
                .AddScalar("HitId", NHibernateUtil.Int32)
                .AddScalar("TheoreticalMonoisotopicMass", NHibernateUtil.Double)
                .AddScalar("ObservedMonoisotopicMass", NHibernateUtil.Double)
                .AddScalar("DataFileId", NHibernateUtil.Int32)
                .AddScalar("DataFileName", NHibernateUtil.String)
                .AddScalar("DataFilePath", NHibernateUtil.String)
                .SetInt32("hitId", hitId)
                .SetResultTransformer(NHibernate.Transform.Transformers.AliasToBean(typeof(ProteoformResultInfo)))
                .List<ProteoformResultInfo>();

            var fragmentIonMap = GetFragmentIonMapByHit(hitId);
            var scoreMap = GetScoreMapByHit(hitId);

            AnnotateProteoformResults(results, fragmentIonMap, scoreMap);

            // SingleOrDefault gives null when the hit has no level 0 confidence, and throws when
            // it has more than one.
            return results.SingleOrDefault();
        }

        /// <summary>
        /// Get the hit id => matching fragment ions for this proteoform
        /// </summary>
        /// <param name="hitId">hit id</param>
        /// <returns>hit id => matching fragment ions</returns>
        private Dictionary<int, ICollection<IMatchingIon>> GetFragmentIonMapByHit(int hitId)
        {
            var map = new Dictionary<int, ICollection<IMatchingIon>>();

            // load in the ion types
            var ionTypes = GetIonTypes().ToDictionary(x => x.Id);

            // The hit ID is an int, so it is formatted straight into the SQL text.
            var sql = string.Format(@"
select ion.HitId,
  ion.IonTypeId,
  ion.ObservedMz,
  ion.TheoreticalMz,
  ion.Charge,
  ion.IonNumber,
  ion.CleavageSiteIndex 
from MatchingIon ion 
where ion.HitId = {0}
order by ion.HitId, ion.IonTypeId, ion.CleavageSiteIndex;", hitId);

            using (var cmd = StatelessSession.Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var ionTypeName = reader[1] as string;

                        // The map holds at most the one hit asked for; it stays empty when the hit
                        // has no ions.
                        if (!map.ContainsKey(hitId))
                            map.Add(hitId, new List<IMatchingIon>());

                        map[hitId].Add(new MatchingIon(ionTypeName, reader[2].GetSafe(0.0), reader[3].GetSafe(0.0), reader[4].GetSafe(0), reader[5].GetSafe(0), reader[6].GetSafe(0), false, null)
                        {
                            IonType = ionTypes[ionTypeName]
                        });
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Returns at most one entry, the given hit's scores, in an array of at least four slots
        /// filled in score type order. No scores gives an empty map.
        /// </summary>
        private Dictionary<int, double[]> GetScoreMapByHit(int hitId)
        {
            var map = new Dictionary<int, double[]>();
            const string sql = @"
select s.Value
from HitScore s
where s.HitId = :hitId
order by s.ScoreTypeId;";

            var query = StatelessSession.CreateSQLQuery(sql)
                .AddScalar("Value", NHibernateUtil.Double)
                .SetInt32("hitId", hitId);

            var scoreIndex = 0;
            foreach (var cellObj in query.List())
            {
                var cells = (double) cellObj;
                if (!map.ContainsKey(hitId))
                {
                    map.Add(hitId, new double[4]);
                    scoreIndex = 0;
                }

                var scores = map[hitId];
                if (scoreIndex == scores.Length)
                    Array.Resize(ref scores, scoreIndex + 1);
                scores[scoreIndex++] = cells;
                map[hitId] = scores;
            }

            return map;
        }

		/// <summary>
		/// Get a spectrum by its id
		/// </summary>
		/// <param name="spectrumId">Spectrum identifier</param>
		/// <returns>Spectrum</returns>
		public Spectrum GetSpectrum(int spectrumId)
		{
			// A List followed by SingleOrDefault: no match gives null.
			var spectraNh = Session.QueryOver<SpectrumNh>().Where(t => t.Id == spectrumId).List();
			return GetSpectraAux(spectraNh).SingleOrDefault();
		}

		/// <summary>
		/// Get spectra from the result set
		/// </summary>
		/// <param name="result">SpectrumNh results</param>
		/// <returns>Enumerable of TopDown Spectra</returns>
		private IEnumerable<Spectrum> GetSpectraAux(IEnumerable<SpectrumNh> result)
		{
			var spectraCollection = new List<Spectrum>();
			foreach (var s in result)
			{
				var spectrum = new Spectrum(s.Level)
				{
					Id = s.Id,
					FragmentationMethodId = s.FragmentationMethodId,
					DetectionType = s.DetectionType
				};

				// add scan headers
				foreach (var scanHeaderNh in s.ScanHeaders)
				{
					spectrum.AddScanHeader(scanHeaderNh);
				}

				// add data arrays
				foreach (var dataArrayNh in s.DataArrays)
				{
					// Null data array entries are skipped, so the spectrum holds only the arrays
					// that exist.
					if (dataArrayNh != null)
						spectrum.AddDataArray(new SpectrumDataArray(dataArrayNh.DataArrayType, dataArrayNh.BinaryDataType, dataArrayNh.Data, dataArrayNh.Compression));
				}

				spectraCollection.Add(spectrum);
			}

			return spectraCollection;	
		}

		/// <summary>
		/// Get spectrum summaries for a particular hit in the search result
		/// </summary>
		/// <param name="hitId">Hit identifier</param>
		/// <returns>Enumerable of <see cref="ISpectrumSummary"/></returns>
		public IEnumerable<ISpectrumSummary> GetSpectra(int hitId)
		{
			// distinct drops duplicate rows from the joins; the outer joins keep spectra that have
			// no scan header.
			const string RawSqlQuery = 
@"
select distinct s.Id as SpectrumId, 
  s.Level, 
  s.FragmentationMethodId, 
  s.DetectionType,
  h.Id as ScanHeaderId,
  h.DataFileId,
  h.ScanIndex,
  h.RetentionTime,
  h.FragmentationMz,
  h.FragmentationMzLowerOffset,
  h.FragmentationMzUpperOffset,
  h.FragmentationEnergy,
  h.FragmentationReactionTime
from Spectrum s 
inner join HitToSpectrum map on map.SpectrumId = s.Id
inner join Hit hit on hit.Id = map.HitId
left outer join ScanHeaderToSpectrum x on x.SpectrumId = s.Id
left outer join ScanHeader h on h.Id = x.ScanHeaderId
where hit.Id = (:hitId);";

			var sqlQuery = StatelessSession.CreateSQLQuery(RawSqlQuery)
				.AddScalar("SpectrumId", NHibernateUtil.Int32)
				.AddScalar("Level", NHibernateUtil.Int32)
				.AddScalar("FragmentationMethodId", NHibernateUtil.String)
				.AddScalar("DetectionType", NHibernateUtil.Enum(typeof(DetectionType)))
				.AddScalar("ScanHeaderId", NHibernateUtil.Int32)
				.AddScalar("DataFileId", NHibernateUtil.Int32)
				.AddScalar("ScanIndex", NHibernateUtil.Int32)
				.AddScalar("RetentionTime", NHibernateUtil.Double)
				.AddScalar("FragmentationMz", NHibernateUtil.Double)
				.AddScalar("FragmentationMzLowerOffset", NHibernateUtil.Double)
				.AddScalar("FragmentationMzUpperOffset", NHibernateUtil.Double)
				.AddScalar("FragmentationEnergy", NHibernateUtil.Double)
				.AddScalar("FragmentationReactionTime", NHibernateUtil.Double)
				.SetParameter("hitId", hitId);

			return GetSpectrumSummariesHelper(sqlQuery);
		}

		/// <summary>
		/// Get spectrum summaries for a particular hit in the search result
		/// </summary>
		/// <param name="sqlQuery">SQL query</param>
		/// <returns>Enumeration of other spectrum summaries</returns>
		private IEnumerable<ISpectrumSummary> GetSpectrumSummariesHelper(IQuery sqlQuery)
		{
			var summaries = new List<ISpectrumSummary>();
			ISpectrumSummary summary = null;

			var results = sqlQuery.SetResultTransformer(NHibernate.Transform.Transformers.AliasToBean<SpectrumScanHeaderBean>()).List();
			foreach (SpectrumScanHeaderBean row in results)
			{
				// create a new object if needed
				if (summary == null || summary.Id != row.SpectrumId)
				{
					summary = new SpectrumSummary
					{
						Id = row.SpectrumId, 
						Level = row.Level, 
						FragmentationMethodId = row.FragmentationMethodId, 
						DetectionType = row.DetectionType
					};
					summaries.Add(summary);
				}

				// probably a better way to check for outer joins with NHibernate, but I'm not sure what it is
				if (row.DataFileId != 0)
				{
					summary.ScanHeaders.Add(new ScanHeaderSummary
					{
						Id = row.ScanHeaderId,
						DataFileId = row.DataFileId,
						ScanIndex = row.ScanIndex,
						RetentionTime = row.RetentionTime,
						DetectionType = row.DetectionType,
						FragmentationMz = row.FragmentationMz,
						FragmentationMzLowerOffset = row.FragmentationMzLowerOffset,
						FragmentationMzUpperOffset = row.FragmentationMzUpperOffset,
						FragmentationEnergy = row.FragmentationEnergy,
						FragmentationReactionTime = row.FragmentationReactionTime
					});
				}
			}

			return summaries;
		}

        /// <summary>
        /// Get the generic results
        /// </summary>
        /// <param name="aggregationLevel">agregation level</param>
        /// <param name="searchId">search id</param>
        /// <param name="fdrCutoff">false discovery rate cutoff</param>
        /// <returns>generic results</returns>
        public IEnumerable<GenericResultInfo> GetGenericResults(AggregationLevel aggregationLevel, int searchId, double fdrCutoff)
        {
            // Each aggregation level picks its own joins and columns; a level not listed leaves
            // these null and the SQL has empty joins.
            var left = default(string);
            var right = default(string);
            var select = default(string);
            switch(aggregationLevel)
            {
                case AggregationLevel.Entry:
                    left = "inner join Entry e on e.Id = lq.ExternalId";
                    select = "e.AccessionNumber as Identifier, e.Description";
                    break;
                
                case AggregationLevel.Protein:
                    left = "inner join Isoform i on i.Id = lq.ExternalId inner join Entry e on e.Id = i.EntryId";
                    // The isoform description is appended to the entry description with " - ";
                    // when the isoform description is null the concatenation is null and ifnull
                    // falls back to the entry description.
                    select = "i.AccessionNumber as Identifier, ifnull(e.Description || ' - ' || i.Description, e.Description) as Description";
                    break;

                case AggregationLevel.Proteoform:
                case AggregationLevel.Proteoform2:
                    // Proteoform and Proteoform2 share the same joins and columns.
                    left = "inner join BiologicalProteoform b on b.Id = lq.ExternalId inner join Isoform i on i.Id = b.IsoformId inner join ChemicalProteoform p on p.Id = b.ChemicalProteoformId";
                    // The description is the sequence followed by the modification hash, or the
                    // bare sequence when there is no hash.
                    select = "i.AccessionNumber as Identifier, ifnull(p.Sequence || p.ModificationHash, p.Sequence) as Description";
                    break;
            }

            switch(aggregationLevel)
            {
                case AggregationLevel.Entry:
                    // The global confidence join depends on the alias added by the matching case
                    // above, so the two switches must cover the same levels.
                    right = "inner join GlobalQualitativeConfidence q on q.ExternalId = e.Id";
                    break;
                
                case AggregationLevel.Protein:
                    right = "inner join GlobalQualitativeConfidence q on q.ExternalId = i.Id";
                    break;

                case AggregationLevel.Proteoform:
                case AggregationLevel.Proteoform2:
                    right = "inner join GlobalQualitativeConfidence q on q.ExternalId = b.Id";
                    break;
            }

            // The slots are used out of order: {0} is the left joins, {1} the selected columns and
            // {2} the global confidence join.
            var sql = string.Format(@"
select h.Id as HitId,
  lq.ExternalId,
  {1},
  h.ScoreForDecoy,
  q.GlobalQValue
from Hit h
inner join LocalQualitativeConfidence lq on lq.HitId = h.Id
{0}
{2}
where lq.AggregationLevel = :level AND q.AggregationLevel = :level AND h.ResultSetId = :searchId and q.GlobalQValue <= :fdrCutoff
order by lq.QValue;", left, select, right);

            return StatelessSession.CreateSQLQuery(sql)
                .AddScalar("HitId", NHibernateUtil.Int32)
                .AddScalar("ExternalId", NHibernateUtil.Int32)
                .AddScalar("Identifier", NHibernateUtil.String)
                .AddScalar("Description", NHibernateUtil.String)
                .AddScalar("ScoreForDecoy", NHibernateUtil.Double)
                .AddScalar("GlobalQValue", NHibernateUtil.Double)
                .SetParameter("level", (int)aggregationLevel)
                .SetParameter("searchId", searchId)
                .SetParameter("fdrCutoff", fdrCutoff)
                .SetResultTransformer(NHibernate.Transform.Transformers.AliasToBean(typeof(GenericResultInfo)))
                .List<GenericResultInfo>();
        }

        /// <summary>
        /// Get the FDR data for the given aggregation level and search id
        /// </summary>
        /// <param name="aggregationLevel">aggregation level</param>
        /// <param name="searchId">search id</param>
        /// <returns>set of decoy scores + target scores</returns>
        public FalseDiscoveryRateData GetFalseDiscoveryRateData(AggregationLevel aggregationLevel, int searchId)
        {
            var fdrData = new FalseDiscoveryRateData();

            const string sql1 = @"
select s.Score
from DecoyScore s
where s.AggregationLevel = :level AND s.ResultSetId = :searchId;";

            var query1 = StatelessSession.CreateSQLQuery(sql1)
                .AddScalar("Score", NHibernateUtil.Double)
                .SetParameter("level", (int)aggregationLevel)
                .SetParameter("searchId", searchId);

            fdrData.DecoyScores = (ICollection<double>)query1.List().Cast<object>().Select(Convert.ToDouble).ToList();

            const string sql2 = @"
select h.ScoreForDecoy as Score, q.GlobalQValue
from Hit h
inner join GlobalQualitativeConfidence q on q.HitId = h.Id
where q.AggregationLevel = :level AND h.ResultSetId = :searchId;";

            var query2 = StatelessSession.CreateSQLQuery(sql2)
                .AddScalar("Score", NHibernateUtil.Double)
                .AddScalar("GlobalQValue", NHibernateUtil.Double)
                .SetParameter("level", (int) aggregationLevel)
                .SetParameter("searchId", searchId);

            // Null scores or q-values become 0.0 through GetSafe.
            fdrData.ForwardScores = (ICollection<ForwardHitData>) query2.List().Cast<object[]>().Select(x => new ForwardHitData(x[0].GetSafe(0.0), x[1].GetSafe(0.0))).ToList();

            return fdrData;
        }

        /// <summary>
        /// Get the result sets
        /// </summary>
        /// <returns>result sets</returns>
        public IEnumerable<IResultSetSummary> GetResultSets()
        {
            // Rows are ordered by result set so each set's score types come together; within a set
            // they are read in the order the database returns them.
            const string sql = @"
select s.Id, s.Name, s.IsActive, map.IsDefault, map.IsVisible, st.Id, st.Name, st.Description, st.Keyword, st.Format, st.BadValueRange, st.GoodValueRange, st.IsLogScale, st.ScoreDirection
from ResultSet s
inner join ResultSetToScoreType map on map.ResultSetId = s.Id
inner join ScoreType st on st.Id = map.ScoreTypeId
order by s.Id";

            // Score types shared by several result sets are built once and the same instance is
            // reused.
            var scoreTypeMap = new Dictionary<int, IScoreType>();
            var results = new List<IResultSetSummary>();

            var lastRow = -1;
            ResultSetSummary resultSummary = null;
            foreach (IList<object> row in RunRawSQL(sql))
            {
                var resultSetId = row[0].GetSafe(0);
                var scoreTypeId = row[5].GetSafe(0);

                if (!scoreTypeMap.ContainsKey(scoreTypeId))
                {
                    scoreTypeMap.Add(scoreTypeId, new ScoreType(
                                                        row[6].GetSafeString(), 
                                                        row[7].GetSafeString(), 
                                                        row[8].GetSafeString(), 
                                                        row[9].GetSafeString(), 
                                                        row[10].GetSafe(0.0), 
                                                        row[11].GetSafe(0.0), 
                                                        row[12].GetSafe(false), 
                                                        row[13].GetSafe(ScoreDirection.LowerIsBetter), 
                                                        scoreTypeId));
                }

                // A new summary starts whenever the result set ID changes; lastRow starts at -1 so
                // the first row always starts one.
                if (resultSetId != lastRow)
                {
                    lastRow = resultSetId;
                    resultSummary = new ResultSetSummary
                                        {
                                            Id = resultSetId,
                                            Name = row[1]?.ToString(),
                                            IsActive = row[2].GetSafe(false),
                                            ScoreTypes = new List<IScoreType>(),
                                            ScoreVisibilityFlags = new List<bool>(),
                                        };
                    results.Add(resultSummary);
                }

                // The default index is the position the score type is about to take, so the first
                // flagged type in a set at position 2 sets DefaultScoreIndex to 2.
                if (row[3].GetSafe(false))
                {
                    resultSummary.DefaultScoreIndex = resultSummary.ScoreTypes.Count;
                }

                // The visibility flag and the score type are added together, so the two lists keep
                // the same indexes.
                resultSummary.ScoreVisibilityFlags.Add(row[4].GetSafe(false));
                resultSummary.ScoreTypes.Add(scoreTypeMap[scoreTypeId]);
            }

            return results;
        }

        /// <summary>
        /// Get the minimal information needed to run a quantitative analysis
        /// </summary>
        /// <returns>The minimal hits (one per proteoform)</returns>
        public ICollection<IQuantMinimalHit> GetQuantMinimalHits()
        {
            // Retention time start, end and mean come from the scan headers of each hit's spectra;
            // hits with no scan header drop out through the inner join.
            const string sql = @"
select bio.ProteoformRecordNum,
       q.GlobalQvalue, 
       x.rtStart as RetentionTimeStart,
       x.rtEnd as RetentionTimeEnd,
       x.rtMean as RetentionTimeMean,
       i.AccessionNumber AS Accession,
       e.Description,
       bio.StartIndex,
       bio.EndIndex,
       p.Sequence,
       p.ModificationHash as ModificationHashCode,
       p.NTerminalModificationSetId, 
       p.NTerminalModificationId,
       p.CTerminalModificationSetId, 
       p.CTerminalModificationId,
       p.MonoisotopicMass as TheoreticalMassMonoisotopic,
       p.AverageMass as TheoreticalMassAverage
from Hit h
inner join GlobalQualitativeConfidence q on q.HitId = h.Id
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
inner join BiologicalProteoform bio on bio.ChemicalProteoformId = p.Id
inner join Isoform i on i.Id = bio.IsoformId
inner join Entry e on e.Id = i.EntryId
inner join 
(
	select xh.Id, min(head.RetentionTime) as rtStart, max(head.RetentionTime) as rtEnd, avg(head.RetentionTime) as rtMean 
  from Hit xh
  inner join HitToSpectrum map on map.HitId = xh.Id
  inner join Spectrum s on s.Id = map.SpectrumId
  inner join ScanHeaderToSpectrum ss on ss.SpectrumId = s.Id
  inner join ScanHeader head on head.Id = ss.ScanHeaderId
  group by xh.Id
) x on x.Id = h.Id
where q.AggregationLevel = :level;";

            return StatelessSession.CreateSQLQuery(sql)
                .AddScalar("ProteoformRecordNum", NHibernateUtil.Int32)
                .AddScalar("GlobalQValue", NHibernateUtil.Double)
                .AddScalar("RetentionTimeStart", NHibernateUtil.Double)
                .AddScalar("RetentionTimeEnd", NHibernateUtil.Double)
                .AddScalar("RetentionTimeMean", NHibernateUtil.Double)
                .AddScalar("Accession", NHibernateUtil.String)
                .AddScalar("Description", NHibernateUtil.String)
                .AddScalar("StartIndex", NHibernateUtil.Int32)
                .AddScalar("EndIndex", NHibernateUtil.Int32)
                .AddScalar("Sequence", NHibernateUtil.String)
                .AddScalar("ModificationHashCode", NHibernateUtil.String)
                .AddScalar("NTerminalModificationSetId", NHibernateUtil.String)
                .AddScalar("NTerminalModificationId", NHibernateUtil.Int32)
                .AddScalar("CTerminalModificationSetId", NHibernateUtil.String)
                .AddScalar("CTerminalModificationId", NHibernateUtil.Int32)
                .AddScalar("TheoreticalMassMonoisotopic", NHibernateUtil.Double)
                .AddScalar("TheoreticalMassAverage", NHibernateUtil.Double)
                .SetParameter("level", 1)
                .SetResultTransformer(NHibernate.Transform.Transformers.AliasToBean<QuantMinimalHit>())
                .List<IQuantMinimalHit>();
        }

        /// <summary>
        /// Filled by AliasToBean, so each property name must match a column alias in the quant
        /// query.
        /// </summary>
        private class QuantMinimalHit : IQuantMinimalHit
        {
            /// <summary>
            /// Gets or sets the proteoform record identifier.
            /// </summary>
            /// <value>
            /// The proteoform record identifier.
            /// </value>
            public int ProteoformRecordNum { get; set; }

            /// <summary>
            /// Gets or sets the global q value.
            /// </summary>
            /// <value>
            /// The global q value.
            /// </value>
            public double GlobalQValue { get; set; }

            /// <summary>
            /// Gets or sets the retention time start.
            /// </summary>
            /// <value>
            /// The retention time start.
            /// </value>
            public double RetentionTimeStart { get; set; }

            /// <summary>
            /// Gets or sets the retention time end.
            /// </summary>
            /// <value>
            /// The retention time end.
            /// </value>
            public double RetentionTimeEnd { get; set; }

            /// <summary>
            /// Gets or sets the retention time mean.
            /// </summary>
            /// <value>
            /// The retention time mean.
            /// </value>
            public double RetentionTimeMean { get; set; }

            /// <summary>
            /// Gets or sets the accession.
            /// </summary>
            /// <value>
            /// The accession.
            /// </value>
            public string Accession { get; set; }

            /// <summary>
            /// Gets or sets the description.
            /// </summary>
            /// <value>
            /// The description.
            /// </value>
            public string Description { get; set; }

            /// <summary>
            /// Gets or sets the start index.
            /// </summary>
            /// <value>
            /// The start index.
            /// </value>
            public int StartIndex { get; set; }

            /// <summary>
            /// Gets or sets the end index.
            /// </summary>
            /// <value>
            /// The end index.
            /// </value>
            public int EndIndex { get; set; }

            /// <summary>
            /// Gets or sets the sequence.
            /// </summary>
            /// <value>
            /// The sequence.
            /// </value>
            public string Sequence { get; set; }

            /// <summary>
            /// Gets or sets the modification hash code.
            /// </summary>
            /// <value>
            /// The modification hash code.
            /// </value>
            public string ModificationHashCode { get; set; }

            /// <summary>
            /// Gets or sets the n terminal modification set id.
            /// </summary>
            /// <value>
            /// The n terminal modification set id.
            /// </value>
            public string NTerminalModificationSetId { get; set; }

            /// <summary>
            /// Gets or sets the n terminal modification id.
            /// </summary>
            /// <value>
            /// The n terminal modification id.
            /// </value>
            public int? NTerminalModificationId { get; set; }

            /// <summary>
            /// Gets or sets the c terminal modification set id.
            /// </summary>
            /// <value>
            /// The c terminal modification set id.
            /// </value>
            public string CTerminalModificationSetId { get; set; }

            /// <summary>
            /// Gets or sets the c terminal modification id.
            /// </summary>
            /// <value>
            /// The c terminal modification id.
            /// </value>
            public int? CTerminalModificationId { get; set; }

            /// <summary>
            /// Gets or sets the theoretical mass monoisotopic.
            /// </summary>
            /// <value>
            /// The theoretical mass monoisotopic.
            /// </value>
            public double TheoreticalMassMonoisotopic { get; set; }

            /// <summary>
            /// Gets or sets the theoretical mass average.
            /// </summary>
            /// <value>
            /// The theoretical mass average.
            /// </value>
            public double TheoreticalMassAverage { get; set; }
        }

        /// <summary>
		/// Run a raw SQL query
		/// </summary>
		/// <param name="rawSqlQuery">SQL query</param>
		/// <returns>Query results</returns>
		public IEnumerable<IList<object>> RunRawSQL(string rawSqlQuery)
        {
            // This is an iterator: the command runs on first enumeration and the reader stays open
            // until enumeration ends, so the connection must remain open until then.
            using (var cmd = StatelessSession.Connection.CreateCommand())
            {
                cmd.CommandText = rawSqlQuery;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row is a new array, so a caller can keep rows after moving on.
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        yield return row;
                    }
                }
            }
        }

		/// <summary>
		/// Run a raw SQL query that is only expecting back one result
		/// </summary>
		/// <param name="rawSqlQuery">SQL query</param>
		/// <returns>Query result</returns>
		public Object RunRawSQLSingleResult(string rawSqlQuery)
		{
			var query = StatelessSession.CreateSQLQuery(rawSqlQuery);
			// UniqueResult throws when the query returns more than one row.
			return query.UniqueResult();
		}

		/// <summary>
		/// Run a raw SQL query that writes data
		/// </summary>
		/// <param name="rawSqlQuery">SQL query</param>
		/// <returns>Number of updated rows</returns>
		public Object RunRawSQLUpdate(string rawSqlQuery)
		{
			var query = StatelessSession.CreateSQLQuery(rawSqlQuery);
			return query.ExecuteUpdate();
		}

		/// <summary>
		/// Get the metadata value for the given key
		/// </summary>
		/// <param name="key">Metadata key</param>
		/// <returns>Matching value for key</returns>
		public string GetMetadata(string key)
		{
			var pair = Session.QueryOver<Metadata>().Where(x => x.Key == key).SingleOrDefault();
			// Only the key is matched here, so this throws when the key is stored under several
			// tables or external IDs.
			return pair != null ? pair.Value : null;
		}

		/// <summary>
		/// Get the metadata value for the given key
		/// </summary>
		/// <param name="key">Metadata key</param>
		/// <param name="table">External table</param>
		/// <param name="externalId">External ID</param>
		/// <returns>Matching value for key</returns>
		public string GetMetadata(string key, string table, int externalId)
		{
			var pair = GetMetadataAux(key, table, externalId);
			return pair?.Value;
		}

		/// <summary>
		/// Get a keyed value out of the database
		/// </summary>
		/// <param name="key">Metadata key</param>
		/// <param name="table">External table</param>
		/// <param name="externalId">External ID</param>
		/// <returns>Metadata pair</returns>
		private Metadata GetMetadataAux(string key, string table, int externalId)
		{
			return Session.QueryOver<Metadata>().Where(x => x.Key == key)
										.And(x => x.TableName == table)
										.And(x => x.ExternalId == externalId).SingleOrDefault();
		}

		/// <summary>
		/// Save a metadata value
		/// </summary>
		/// <param name="key">Metadata key</param>
		/// <param name="value">Metadata value</param>
		/// <param name="table">Originating table</param>
		/// <param name="externalId">External ID</param>
		public void SaveMetadata(string key, string value, string table = "", int externalId = 0)
		{
			// The key, table and external ID together identify one row; an existing row is updated
			// and a missing one inserted.
			var pair = GetMetadataAux(key, table, externalId);

			if (pair == null)
			{
				// insert (columns named: a report made by the sqlite-net admin has Value second)
				StatelessSession.CreateSQLQuery("insert INTO DbMetadata (MetadataKey, TableName, ExternalId, Value) VALUES (:key, :table, :externalId, :value);")
					.SetString("key", key)
					.SetString("table", table)
					.SetInt32("externalId", externalId)
					.SetString("value", value)
					.ExecuteUpdate();
			}
			else
			{
				// update
				StatelessSession.CreateSQLQuery("update DbMetadata set Value = :value where MetadataKey = :key and TableName = :table and ExternalId = :externalId;")
					.SetString("value", value)
					.SetString("key", key)
					.SetString("table", table)
					.SetInt32("externalId", externalId)
					.ExecuteUpdate();
			}
		}

		/// <summary>
		/// Remove metadata
		/// </summary>
		/// <param name="key">Metadata key</param>
		public void RemoveMetadata(string key)
		{
			// The empty table and 0 ID match what SaveMetadata stores when only a key is given.
			RemoveMetadata(key, "", 0);
		}

		/// <summary>
		/// Remove metadata
		/// </summary>
		/// <param name="key">Metadata key</param>
		/// <param name="table">Originating table</param>
		/// <param name="externalId">External ID</param>
		public void RemoveMetadata(string key, string table, int externalId)
		{
			var pair = GetMetadataAux(key, table, externalId);
			// The pair is deleted through the stateful Session; nothing is deleted when no pair is stored.
			if (pair != null)
			{
				Session.Delete(pair);
			}
		}
	        #region Core information contract (the built ICoreInformationProvider's members over the lookups above)

        IEnumerable<IModification> IModificationProvider.GetModifications() => GetModifications();

        IEnumerable<IModificationGroup> ICoreInformationProvider.GetModificationGroups() => GetModificationRoles();

        IEnumerable<IModification> ICoreInformationProvider.GetModificationsByGroup(IModificationGroup group) =>
            GetModificationsByRole(Session.Get<ModificationRole>(group.Id));

        IEnumerable<IModificationSet> ICoreInformationProvider.GetModificationSets() => GetModificationSets();

        IEnumerable<ICleavageRule> ICoreInformationProvider.GetCleavageRules() => GetCleavageRules();

        IIonType ICoreInformationProvider.GetIonType(IonPair pair, Terminus terminus) => GetIonType(pair, terminus);

        IEnumerable<IIonType> ICoreInformationProvider.GetIonTypes() => GetIonTypes();

        IEnumerable<IIonType> ICoreInformationProvider.GetIonTypesByFragmentationMethodId(string fragmentationMethodId) =>
            GetIonTypesByFragmentationMethodId(fragmentationMethodId);

        IFragmentationMethod ICoreInformationProvider.GetFragmentationMethod(string id) => GetFragmentationMethod(id);

        IEnumerable<IFragmentationMethod> ICoreInformationProvider.GetFragmentationMethods() => GetFragmentationMethods();

        IElement TopDownProteomics.Chemistry.IElementProvider.GetElement(int atomicNumber, int? fixedIsotopeNumber) =>
            fixedIsotopeNumber == null ? GetElement(atomicNumber)
                : Tests.MockElementProvider.CreateFixedIsotopeElement(GetElement(atomicNumber), fixedIsotopeNumber.Value);

        IElement TopDownProteomics.Chemistry.IElementProvider.GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber) =>
            fixedIsotopeNumber == null ? GetElement(symbol.ToString())
                : Tests.MockElementProvider.CreateFixedIsotopeElement(GetElement(symbol.ToString()), fixedIsotopeNumber.Value);

        TopDownProteomics.Biochemistry.IResidue TopDownProteomics.Biochemistry.IResidueProvider.GetResidue(char symbol) =>
            (TopDownProteomics.Biochemistry.IResidue)GetAminoAcid(symbol);

        IEnumerable<TopDownProteomics.Biochemistry.IResidue> TopDownProteomics.Biochemistry.IResidueProvider.GetResidues() =>
            GetAminoAcids().Cast<TopDownProteomics.Biochemistry.IResidue>();

        #endregion
    }
}
