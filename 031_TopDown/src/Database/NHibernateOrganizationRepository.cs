using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using FluentNHibernate.Cfg.Db;
using MathNet.Numerics.LinearAlgebra.Single;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Criterion;
using TopDown.Biochemistry;
using TopDown.Chemistry;
using TopDown.Database;
using TopDown.Database.NHibernateEntities;
using TopDown.Database.ProteomicsDataSet;
using TopDown.Digestion;
using TopDown.InstrumentData;
using TopDown.IO;
using TopDown.Interfaces;
using TopDown.Results;
using TopDown.Scoring;
using TopDown.Search;
using TopDown.Tools;
using TopDown.MassSpectrometry;

namespace TopDown.Database
{
    using IModification = TopDown.Biochemistry.IModification;
    using IElement = TopDownProteomics.Chemistry.IElement;
    using IIonType = TopDown.MassSpectrometry.IIonType;
    using IIsotope = TopDownProteomics.Chemistry.IIsotope;
    public class NHibernateOrganizationRepository : NHibernateRepositoryBase, IOrganizationRepository, IExtendedInformationProvider, ICoreInformationRepository
    {
        // Constructors

        internal NHibernateOrganizationRepository(ISessionFactory sessionFactory, bool autoCreateTransaction) : base( sessionFactory, autoCreateTransaction )
        { }


        // Generic repository methods

        public void Save< T >( T item )
        {
            Session.SaveOrUpdate( item );
        }

        public void Remove< T >( T item )
        {
            Session.Delete( item );
        }


        // Metadata

        public string GetMetadata( string key )
        {
            // Uses the same empty table and id 0 as the defaults of SaveMetadata and the
            // one-argument RemoveMetadata.
            Metadata metadata = GetMetadataAux( key, string.Empty, 0 );

            if ( metadata != null )
            {
                return metadata.Value;
            }

            return null;
        }

        public string GetMetadata( string key, string table, int externalId )
        {
            Metadata metadata = GetMetadataAux( key, table, externalId );

            if ( metadata != null )
            {
                return metadata.Value;
            }

            return null;
        }

        /// <summary>
        /// A metadata row is identified by key, table name and external id together; at most one
        /// row may match, or SingleOrDefault throws.
        /// </summary>
        private Metadata GetMetadataAux( string key, string table, int externalId )
        {
            return
                Session.QueryOver< Metadata >()
                    .Where( x => x.Key == key )
                    .And( x => x.TableName == table )
                    .And( x => x.ExternalId == externalId )
                    .SingleOrDefault();
        }

        /// <summary>
        /// The defaults of an empty table and id 0 are the same values that the one-argument
        /// RemoveMetadata looks for.
        /// </summary>
        public void SaveMetadata( string key, string value, string table = "", int externalId = 0 )
        {
            // Update or insert: an existing row for this key, table and id keeps its identity and
            // only its value changes.
            Metadata metadata = GetMetadataAux( key, table, externalId );

            if ( metadata == null )
            {
                metadata = new Metadata( key, value, table, externalId );
            }
            else
            {
                metadata.Value = value;
            }

            Session.SaveOrUpdate( metadata );
        }

        public void RemoveMetadata( string key )
        {
            RemoveMetadata( key, string.Empty, 0 );
        }

        public void RemoveMetadata( string key, string table, int externalId )
        {
            // When nothing matches, the result is null and there is nothing to delete.
            Metadata metadata = GetMetadataAux( key, table, externalId );
            if ( metadata != null )
            {
                Session.Delete( metadata );
            }
        }


        // DataFile

        public int SaveDataFile( DataFile dataFile )
        {
            // Save
            Session.SaveOrUpdate( dataFile );

            // Return the Id

            return dataFile.Id;
        }

        public void SaveDataFileStatus( int dataFileId, DataFileStatus status )
        {
            // No save call follows; the change reaches the database only when the session flushes
            // the tracked entity. An unknown id gives a null file, and assigning to it throws.
            DataFile file = GetDataFile( dataFileId );
            file.Status = status;
        }

        public void SetDataFileError( int dataFileId, string errorMessage )
        {
            // Like the status update, this relies on the session tracking the loaded entity;
            // nothing is saved explicitly.
            DataFile file = GetDataFile( dataFileId );
            file.HasError = true;
            file.ErrorMessage = errorMessage;
        }

        public void ClearDataFileError( int dataFileId )
        {
            // Clears the flag and the message together so the error state stays consistent.
            DataFile file = GetDataFile( dataFileId );
            file.HasError = false;
            file.ErrorMessage = null;
        }


        // Project Category

        public ICollection< ProjectCategory > GetProjectCategories()
        {
            // Categories are returned ordered by their Level property, ascending.
            return GetEnumerable< ProjectCategory >( Order.Asc( "Level" ) ).ToList();
        }

        public int SaveProjectCategory( ProjectCategory category )
        {
            Session.SaveOrUpdate( category );
            // The Id is read after SaveOrUpdate so a new category returns its newly assigned
            // identifier.
            return category.Id;
        }

        public void RemoveProjectCategory( ProjectCategory category )
        {
            Session.Delete( category );
        }

        public ProjectCategory GetProjectCategory( int projectCategoryId )
        {
            return Session.Get< ProjectCategory >( projectCategoryId );
        }


        public ICollection< ProjectCategoryValue > GetLevelsForDataFile( int dataFileId )
        {
            // Projects the Level of each mapping row, so the result has one category value per row
            // mapped to the data file.
            return Session.QueryOver< ProjectCategoryValueToDataFileNh >().Where( x => x.DataFile.Id == dataFileId ).Select( x => x.Level ).List< ProjectCategoryValue >();
        }

        public void RemoveAllMappingsToCategory( ProjectCategory category )
        {
            // Finds every data file mapping whose value belongs to this category. This uses the
            // category's CategoryValues as they are loaded now, so values added but not yet saved
            // are not matched.
            IList< ProjectCategoryValueToDataFileNh > toDelete = Session.QueryOver< ProjectCategoryValueToDataFileNh >()
                                                                        .WhereRestrictionOn( x => x.Level.Id ).IsIn( category.CategoryValues.Select( x => x.Id ).ToList() )
                                                                        .List< ProjectCategoryValueToDataFileNh >();


            foreach ( ProjectCategoryValueToDataFileNh mapping in toDelete )
            {
                // Deletes go through the stateless session, so they skip the session cache and any
                // cascades; mapping instances loaded in Session are not updated.
                StatelessSession.Delete( mapping );
            }
        }

        /// <summary>
        /// Set the project categories associated with a given data file.
        /// </summary>
        /// <param name="dataFileId">Id of the data file</param>
        /// <param name="projectCategoryValueIds">Project category value Ids to associate with the data file</param>
        public void SetProjectCategoryAssignments( int dataFileId, IEnumerable< int > projectCategoryValueIds )
        {
            // A null list is treated as empty, so every existing category assignment for the data
            // file is removed.
            if ( projectCategoryValueIds == null ) projectCategoryValueIds = new Collection< int >();

            List< int > toAdd = new List< int >( projectCategoryValueIds );

            // Reads the categorization of every data file and then picks out this one; only the
            // matching summary is used, and the loop stops at it.
            IEnumerable< DataFileCategorizationSummary > dataFileCategorization = GetDataFileCategorization();
            foreach ( DataFileCategorizationSummary currentDataFileSummary in dataFileCategorization )
            {
                if ( currentDataFileSummary.DataFileId == dataFileId )
                {
                    // this is the data file in question, check if a row exists in the db for each of these project category values

                    foreach ( int value in currentDataFileSummary.ProjectCategoryValueIds )
                    {
                        // Values already stored and still wanted are dropped from toAdd so they
                        // are not inserted a second time; values stored but no longer wanted are
                        // deleted.
                        if ( projectCategoryValueIds.Contains( value ) )
                        {
                            // some item that is already in the db
                            toAdd.Remove( value );
                        }
                        else
                        {
                            // need to delete this db item
                            ProjectCategoryValueToDataFileNh dummyProjectCategoryValueToDataFileNh = new ProjectCategoryValueToDataFileNh( ProjectCategoryValue.CreateDummyProjectCategoryValue( value ),
                                                                                                                                           new DataFileNh { Id = dataFileId }
                                );

                            Session.Delete( dummyProjectCategoryValueToDataFileNh );
                        }
                    }

                    // Each data file id appears at most once in the categorization, so no later
                    // summary can match.
                    break;
                }
            }

            // Whatever is left in toAdd was not found in the database for this file; if the file
            // had no summary, all requested ids end up here. Duplicate ids in the input list stay
            // in toAdd and are saved more than once.
            foreach ( int newProjectCategoryValueId in toAdd )
            {
                ProjectCategoryValueToDataFileNh dummyProjectCategoryValueToDataFileNh = new ProjectCategoryValueToDataFileNh( ProjectCategoryValue.CreateDummyProjectCategoryValue( newProjectCategoryValueId ),
                                                                                                                               new DataFileNh { Id = dataFileId }
                    );

                Session.SaveOrUpdate( dummyProjectCategoryValueToDataFileNh );
            }
        }

        /// <summary>
        /// Map a data file Id to the appropriate project category values.
        /// </summary>
        /// <returns>A collection of categorization summary objects.</returns>
        public IEnumerable< DataFileCategorizationSummary > GetDataFileCategorization()
        {
            // The left outer join keeps data files that have no category mapping; such rows come
            // back with a null ProjectCategoryValueId.
            ISQLQuery sqlQuery = Session.CreateSQLQuery( @"
select f.Id, f.Name, f.FilePath, c.ProjectCategoryValueId, f.Status, f.HasError, f.ErrorMessage
from DataFile f
left outer join ProjectCategoryValueToDataFile c on c.DataFileId = f.Id;" );

            // A file with several category values comes back as one row per value, so rows are
            // grouped by data file id into one summary each. For example, rows (5, value 2) and
            // (5, value 7) become a single summary for file 5 with ids [2, 7].
            Dictionary< int, DataFileCategorizationSummary > historicToDataFileCategorizationSummaryMap = new Dictionary< int, DataFileCategorizationSummary >();

            foreach ( object[] row in sqlQuery.List() )
            {
                int      dataFileId            = Convert.ToInt32( row[0] );
                string   dataFileName          = row[1] == null ? null : row[1].ToString();
                string   dataFileFilePath      = row[2] == null ? null : row[2].ToString();
                int?     projectCategoryValueId;

                // A null here comes from the outer join and means the file has no category
                // mapping.
                if ( row[3] != null )
                {
                     projectCategoryValueId = Convert.ToInt32( row[3] );
                }
                else
                {
                    projectCategoryValueId = null;
                }

                DataFileStatus dataFileStatus           = ( DataFileStatus ) Convert.ToInt32( row[4] );
                bool           dataFileHasError         = Convert.ToBoolean( row[5] );
                // Convert.ToString turns a null error message into an empty string, not null.
                string         dataFileErrorMessage     = Convert.ToString( row[6] );

                // Only the first row for a file creates its summary; the name, path, status and
                // error fields of later rows for the same file are not read again.
                if ( !historicToDataFileCategorizationSummaryMap.ContainsKey( dataFileId ) )
                {
                    historicToDataFileCategorizationSummaryMap.Add( dataFileId,
                                                                    new DataFileCategorizationSummary( dataFileId, dataFileName, dataFileFilePath, dataFileStatus, dataFileHasError, dataFileErrorMessage ) );
                }

                // Files without any mapping still get a summary, with an empty list of value ids.
                if ( projectCategoryValueId.HasValue )
                {
                    historicToDataFileCategorizationSummaryMap[ dataFileId ].ProjectCategoryValueIds.Add( projectCategoryValueId.Value );
                }
            }

            return historicToDataFileCategorizationSummaryMap.Values;
        }


        // Parameter Sets

        public void SaveParameterSet( ParameterSet parameterSet )
        {
            Session.SaveOrUpdate( parameterSet );
        }

        public IEnumerable< ParameterSet > GetParameterSets()
        {
            return GetEnumerable< ParameterSet >();
        }


        // SearchTargets

        public ICollection< SearchTarget > GetSearchTargets()
        {
            return GetEnumerable< SearchTarget >().ToList();
        }

        public void SaveSearchTarget( SearchTarget searchTarget )
        {
            Session.SaveOrUpdate( searchTarget );
        }

        public void RemoveSearchTarget( SearchTarget searchTarget )
        {
            Session.Delete( searchTarget );
        }

        // Processing runs

        public IEnumerable< ProcessingRun > GetProcessingRuns()
        {
            // Read through the stateless session, so the returned runs are not tracked; changes to
            // them need SaveProcessingRun.
            return StatelessSession.QueryOver< ProcessingRun >().List();
        }

        public void SaveProcessingRun( ProcessingRun processingRun )
        {
            Session.SaveOrUpdate( processingRun );
        }


        public DataFile GetDataFile( int dataFileId )
        {
            return Session.Get< DataFile >( dataFileId );
        }

        public IEnumerable< DataFile > GetDataFiles()
        {
            return GetEnumerable< DataFile >().ToList();
        }

        /// <summary>
        /// Gets process run object associated with a data file Id.
        /// </summary>
        /// <param name="dataFileId">
        ///     Data file Id to use to query the ProcessingRunDataFileMap table.
        /// </param>
        /// <returns>ProcessingRun object that is mapped to the data file.</returns>
        public ProcessingRun GetProcessingRun( int dataFileId )
        {
            // SingleOrDefault throws when the data file is mapped to more than one processing run,
            // and returns null when it is mapped to none.
            return Session.QueryOver< ProcessingRun >()
                          .JoinQueryOver< ProcessingRunDataFileMapping >( a => a.DataFileMappings )
                          .Where( m => m.DataFileId == dataFileId )
                          .SingleOrDefault();
        }

        /// <summary>
        /// Get the search parameter object.
        /// </summary>
        /// <returns>The one SearchParameter object that is stored.</returns>
        public SearchParameters GetSearchParameters()
        {
            // Returns the first owned parameter set in storage order and ignores IsSelected,
            // unlike GetSelectedParameterSetOwnedBy.
            foreach ( ParameterSet parameterSet in GetParameterSets() )
            {
                if ( parameterSet.IsOwnedBy< SearchParameters >() )
                {
                    return SearchParameters.CreateFromParameterSet( parameterSet );
                }
            }

            return null;
        }


        /// <summary>
        /// Get the ScoreCutoffParameter object.
        /// </summary>
        /// <returns>The one ScoreCutoffParameter object that is stored.</returns>
        public ScoreCutoffParameters GetScoreCutoffParameters()
        {
            // Returns the first matching set whether or not it is selected; null when no set is
            // owned by ScoreCutoffParameters.
            foreach ( ParameterSet parameterSet in GetParameterSets() )
            {
                if ( parameterSet.IsOwnedBy< ScoreCutoffParameters >() )
                {
                    return ScoreCutoffParameters.CreateFromParameterSet( parameterSet );
                }
            }

            return null;
        }


        /// <summary>
        /// Get the ParameterSet object that is owned by a concrete type, T, and is active, that is, specified as
        /// active by the IsSelected property, or null if there is none.
        /// </summary>
        /// <returns>The ParameterSet object for type T.</returns>
        /// <typeparam name="T">The owner type of the ParameterSet to retrieve.</typeparam>
        public ParameterSet GetSelectedParameterSetOwnedBy< T >()
        {
            // When several selected sets share this owner, the first one in enumeration order is
            // returned.
            foreach ( ParameterSet parameterSet in GetParameterSets() )
            {
                if ( parameterSet.IsSelected && parameterSet.IsOwnedBy< T >() )
                {
                    return parameterSet;
                }
            }

            return null;
        }


        /// <summary>
        /// Get the ParameterSet object that is implemented by a concrete type, T. This is particularly useful when the type is
        /// specific to a particular ProcessingRun (such as an extension of IFileProcessor), and therefore will only be registered
        /// with the ParameterSet that's specified for a particular ProcessingRun, rather than a more general ParameterSet.
        /// </summary>
        /// <returns>The ParameterSet object that is implemented for type T.</returns>
        /// <typeparam name="T">The implementor type of the ParameterSet to retrieve.</typeparam>
        public ParameterSet GetSelectedParameterSetImplementing< T >()
        {
            // Uses IsImplementedBy, not IsOwnedBy, so it matches on the implementing type.
            foreach ( ParameterSet parameterSet in GetParameterSets() )
            {
                if ( parameterSet.IsSelected && parameterSet.IsImplementedBy< T >() )
                {
                    return parameterSet;
                }
            }

            return null;
        }

        /// <summary>
        /// Return the data files that are mapped to a particular category value.
        /// </summary>
        /// <param name="categoryValueIds">Ids of the category values to look up.</param>
        /// <returns>Data files that are mapped to a category value.</returns>
        public ICollection< int > GetDataFileIdsForCategoryValues( IEnumerable< int > categoryValueIds )
        {
            // The list holds the category value ids, not data file ids, even with this name.
            List< int > dataFileIds = categoryValueIds.ToList();

            // An empty IN list would give invalid SQL, so an empty input returns an empty array
            // without a query.
            if ( dataFileIds.Count > 0 )
            {
                // The result holds one entry per mapping row, so a data file mapped to several of
                // the given values appears more than once.
                return StatelessSession.CreateSQLQuery(
                                                       @"
select map.DataFileId
from ProjectCategoryValueToDataFile map
where map.ProjectCategoryValueId in (:categoryValueIds);"
                                                      ).AddScalar( "DataFileId", NHibernateUtil.Int32 )
                                       .SetParameterList( "categoryValueIds", dataFileIds ).List< int >();
            }

            return new int[] { };
        }


        // Molecular masses.

        /// <summary>
        /// Loads the given amino acids.
        /// </summary>
        /// <param name="aminoAcids">amino acids.</param>
        public void LoadAminoAcids( IEnumerable< IResidue > aminoAcids )
        {
            SaveEnumerable< IResidue >( aminoAcids );
        }

        /// <summary>
        /// Loads the given modifications.
        /// </summary>
        /// <param name="modifications">Modification objects.</param>
        public void LoadModifications( IEnumerable< Modification > modifications )
        {
            SaveEnumerable( modifications );
        }

        public void LoadModifications(params Modification[] modifications)
        {
            // The cast picks the IEnumerable overload; without it this call would go back to the
            // params overload.
            LoadModifications( ( IEnumerable< Modification > ) modifications );
        }

        /// <summary>
        /// Loads the given modification set.
        /// </summary>
        /// <param name="modificationSet">
        ///     ModificationSet object to load.
        /// </param>
        public void LoadModificationSet( ModificationSet modificationSet )
        {
            Save( modificationSet );
        }


        /// <summary>
        /// Loads the given modification type.
        /// </summary>
        /// <param name="modificationType">
        ///     ModificationType object to load.
        /// </param>
        public void LoadModificationType( ModificationType modificationType )
        {
            Save(modificationType);
        }

        /// <summary>
        /// Loads the given modification relationship.
        /// </summary>
        /// <param name="firstModification">The base modification.</param>
        /// <param name="secondModification">The related modification.</param>
        /// <param name="relationshipType">The type of relation between the two modifications.</param>
        public void LoadModificationRelationship( Modification firstModification, Modification secondModification, ModificationRelationshipType relationshipType )
        {
            ModificationRelationship modificationRelationship = new ModificationRelationship(firstModification, secondModification, relationshipType);
            Save(modificationRelationship);
        }

        /// <summary>
        /// Loads the given modification roles.
        /// </summary>
        /// <param name="roles">ModificationRole objects.</param>
        public void LoadModificationRoles( IEnumerable< ModificationRole > roles )
        {
            SaveEnumerable ( roles );
        }

        /// <summary>
        /// Loads the given cleavage rules.
        /// </summary>
        /// <param name="cleavageRules">
        ///     CleavageRule objects.
        /// </param>
        public void LoadCleavageRules( IEnumerable< CleavageRule > cleavageRules )
        {
            SaveEnumerable( cleavageRules );
        }

        // Fragmentation methods.

        /// <summary>
        /// Load the given ion types.
        /// </summary>
        /// <param name="ionTypes">IonType objects.</param>
        public void LoadIonTypes( IEnumerable< IonType > ionTypes )
        {
            SaveEnumerable( ionTypes );
        }


        /// <summary>
        /// Loads the given fragmentation methods.
        /// </summary>
        /// <param name="fragmentationMethods">
        ///     FragmentationMethod objects.
        /// </param>
        public void LoadFragmentationMethods( IEnumerable< FragmentationMethod > fragmentationMethods )
        {
            SaveEnumerable( fragmentationMethods );
        }
        

        /// <summary>
        /// Specifies that the ion type @emphasis{ionType} is used (among other possible ion types) when the peptide gets
        /// fragmented by the fragmentation method @emphasis{fragmentationMethod}.
        /// </summary>
        /// <param name="ionType">
        ///     Ion type used by the @emphasis{fragmentationMethod}.
        /// </param>
        /// <param name="fragmentationMethod">
        ///     The fragmentation method.
        /// </param>
        public void LoadIonTypeFragmentationMethodMapping( IonType ionType, FragmentationMethod fragmentationMethod )
        {
            IonTypeFragmentationMethodPair ionTypeFragmentationMethodPair = new IonTypeFragmentationMethodPair( ionType, fragmentationMethod );
            Save( ionTypeFragmentationMethodPair );
        }


        // Modification Semantics

        /// <summary>
        /// Specifies that a modification can be within a role.
        /// </summary>
        /// <param name="modification">
        ///     Modification that is associated with a @emphasis{role}.
        /// </param>
        /// <param name="role">
        ///     Modification role.
        /// </param>
        public void LoadModificationRoleMap( Modification modification, ModificationRole role )
        {
            ModificationRolePair modificationRolePair = new ModificationRolePair( modification, role );
            // Session.Save always inserts, so loading the same modification and role pair twice
            // adds a second row.
            Session.Save( modificationRolePair );
        }


        /// <summary>
        /// Loads the given taxons.
        /// </summary>
        /// <param name="taxons">
        ///     Taxon objects.
        /// </param>
        public void LoadTaxonomy( IEnumerable< Taxon > taxons )
        {
            SaveEnumerable( taxons );
        }


        /// <summary>
        /// Stores a monoisotopic and an average mass values for a particle (proton, electron, neutron, hydrogen, water etc.)
        /// </summary>
        /// <param name="id">
        ///     Particle identifier.
        /// </param>
        /// <param name="monoisotopicMass">
        ///     @emphasis{id}-particle's monoisotopic mass.
        /// </param>
        /// <param name="averageMass">
        ///     @emphasis{id}-particle's average mass.
        /// </param>
        public void LoadCommonMass( string id, double monoisotopicMass, double averageMass )
        {
            CommonMass commonMass = new CommonMass( id, monoisotopicMass, averageMass );
            Save( commonMass );
        }


        /// <summary>
        /// Loads an added element.
        /// </summary>
        /// <param name="elements">Data to write to the database.</param>
        public void LoadElements( IEnumerable< IElement > elements )
        {
            // Each element is wrapped together with a new list of its isotopes, and every isotope
            // is wrapped with a reference back to its parent.
            foreach ( IElement element in elements )
            {
                // Create a new db object from this element and its isotopes.
                ElementNh toLoad = ElementNh.Wrap( element );
                toLoad.Isotopes = new List< IsotopeNh >();

                foreach ( IIsotope isotope in element.Isotopes )
                {
                    toLoad.Isotopes.Add( IsotopeNh.Wrap( isotope, toLoad ) );
                }

                // Save it.
                Session.Save( toLoad );
            }
        }

        /// <summary>
        /// Unmaps all modifications from the given modification role.
        /// </summary>
        /// <param name="modificationRoleId">
        ///     Modification role ID.
        /// </param>
        public void DeleteModificationRoleMaps( int modificationRoleId )
        {
            // The pairs are loaded and then deleted one at a time through the session, so each
            // delete goes through normal session handling.
            var modificationRolePairs = Session.QueryOver< ModificationRolePair >().Where( x => x.ModificationRole.Id == modificationRoleId ).List();
            foreach ( ModificationRolePair modificationRolePair in modificationRolePairs )
            {
                Session.Delete( modificationRolePair );
            }
        }


        // Level II Getters

        /// <summary>
        /// Returns an enumerable collection of all amino acids.
        /// </summary>
        public IEnumerable< IResidue > GetAminoAcids()
        {
            return GetEnumerable< AminoAcid >();
        }


        public IResidue GetAminoAcid( char symbol )
        {
            // Amino acids are keyed by the integer value of their symbol character.
            return Session.Get< AminoAcid >( ( int ) symbol );
        }


        private IEnumerable< IModification > GetModifications()
        {
            return GetEnumerable< Modification >();
        }


        public IEnumerable< IModification > GetModificationsForAminoAcid( IResidue aminoAcid )
        {
            // Matches on the Origin column against the residue symbol.
            return Session.CreateCriteria( typeof( Modification ) ).Add( Restrictions.Eq( "Origin", aminoAcid.Symbol ) ).List< Modification >();
        }


        /// <summary>
        /// Finds the equivalent modification given the current modification set id and a modification id. <para />
        /// This implementation ignores translocation related relationships because the first and second modification have the same identity (being the same modification being applied to the same residue).
        /// </summary>
        /// <param name="sourceModificationSetId">The current modification set id.</param>
        /// <param name="sourceModificationId">The current modification id.</param>
        /// <param name="targetModificationSetId">The desired modification set id.</param>
        /// <returns>IModification of matching specification in target modification set.</returns>
        public IModification GetEquivalentModification(string sourceModificationSetId, int sourceModificationId, string targetModificationSetId)
        {
            // Only Equivalent relationships are used for the lookup.
            const ModificationRelationshipType modificationRelationshipType = ModificationRelationshipType.Equivalent;

            Modification modification;

            //Find relationships where the given modification set and id is the first modification of the relationship.
            modification = Session.QueryOver<ModificationRelationship>()
                                         .Where(x => x.FirstModification.ModificationSetId == sourceModificationSetId)
                                         .And(x => x.FirstModification.ModificationId == sourceModificationId)
                                         .And(x => x.SecondModification.ModificationSetId == targetModificationSetId)
                                         .And(x => x.RelationshipType == modificationRelationshipType)
                                         .Select(x => x.SecondModification)
                                         .List<Modification>().FirstOrDefault();

            // A match found in the first direction is returned without running the second query.
            if (modification != null) return modification;

            //Find relationships where the given modification set and id is the second modification of the relationship.
            modification = Session.QueryOver<ModificationRelationship>()
                                         .Where(x => x.SecondModification.ModificationSetId == sourceModificationSetId)
                                         .And(x => x.SecondModification.ModificationId == sourceModificationId)
                                         .And(x => x.FirstModification.ModificationSetId == targetModificationSetId)
                                         .And(x => x.RelationshipType == modificationRelationshipType)
                                         .Select(x => x.FirstModification)
                                         .List<Modification>().FirstOrDefault();

            // Null when neither direction has an equivalent in the target set.
            return modification;
        }


        /// <summary>
        /// Returns an enumerable list of IModifications equivalent to the given modification.
        /// </summary>
        /// <param name="modificationSetId">The ModificationSet id.</param>
        /// <param name="modificationId">The Modification id.</param>
        public IEnumerable< IModification > GetEquivalentModifications( string modificationSetId, int modificationId )
        {
            // Only relationships where the given modification is the first member are searched,
            // unlike GetEquivalentModification.
            return Session.QueryOver< ModificationRelationship >()
                          .Where( x => x.FirstModification.ModificationSetId == modificationSetId )
                          .And( x => x.FirstModification.ModificationId == modificationId )
                          .And( x => x.RelationshipType == ModificationRelationshipType.Equivalent )
                          .Select( x => x.SecondModification ).List< Modification >();
        }


        /// <summary>
        ///     Returns an enumerable collection of modification roles.
        /// </summary>
        public IEnumerable< ModificationRole > GetModificationRoles()
        {
            return GetEnumerable< ModificationRole >();
        }


        /// <summary>
        /// The method returns a list of modifications that are within the given role.
        /// </summary>
        /// <param name="role">Modification role.</param>
        /// <returns>Modification objects assigned to the role.</returns>
        public IEnumerable< IModification > GetModificationsByRole( ModificationRole role )
        {
            // The role is passed as a one-element IN list; the result keeps the order of the pairs
            // returned.
            IList< ModificationRolePair > modificationRolePair = Session.CreateCriteria( typeof(ModificationRolePair) ).Add( Restrictions.In( "ModificationRole", new[] { role } ) ).List< ModificationRolePair >();
            List< Modification > modifications = new List< Modification >();
            foreach ( var mrp in modificationRolePair )
            {
                modifications.Add( mrp.Modification );
            }
            return modifications;
        }


        /// <summary>
        /// Returns all modification sets.
        /// </summary>
        public IEnumerable< ModificationSet > GetModificationSets()
        {
            return Session.QueryOver<ModificationSet>().List();
        }


        /// <summary>
        /// Returns an enumerable collection of cleavage rules.
        /// </summary>
        public IEnumerable< CleavageRule > GetCleavageRules()
        {
            return GetEnumerable< CleavageRule >();
        }


        /// <summary>
        /// Returns a given ion type.
        /// </summary>
        /// <param name="pair">Ion pair (a- and d-, b- and y-, etc).</param>
        /// <param name="terminus">N or C-terminal ion type.</param>
        public IonType GetIonType( IonPair pair, Terminus terminus )
        {
            // Only the standard ion type is matched, with no custom addition or subtraction
            // formula; more than one such row makes SingleOrDefault throw.
            return Session.QueryOver<IonType>().Where(x => x.IonPair == pair)
                            .And(x => x.Terminus == terminus)
                            .And(x => x.CustomAdditionFormula == null)
                            .And(x => x.CustomSubtractFormula == null)
                            .SingleOrDefault();
        }


        /// <summary>
        ///     Returns an enumerable collection of ion types.
        /// </summary>
        public IEnumerable< IonType > GetIonTypes()
        {
            return GetEnumerable< IonType >();
        }


        /// <summary>
        /// Returns a given fragmentation method.
        /// </summary>
        /// <param name="id">
        ///     Fragmentation method ID.
        /// </param>
        public FragmentationMethod GetFragmentationMethod( string id )
        {
            return Session.QueryOver<FragmentationMethod>()
                            .Where(x => x.Id == id)
                            .SingleOrDefault();
        }


        /// <summary>
        ///     Returns an enumerable collection of fragmentation methods.
        /// </summary>
        public IEnumerable< FragmentationMethod > GetFragmentationMethods()
        {
            return GetEnumerable< FragmentationMethod >();
        }

        /// <summary>
        /// Returns an enumerable collection of ion types given a fragmentation method id.
        /// </summary>
        public IEnumerable<IonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId)
        {
            // The pairs are filtered in the query and then reduced to their ion types in memory.
            return Session.CreateCriteria(typeof(IonTypeFragmentationMethodPair)).Add(Restrictions.Eq("FragmentationMethod.Id", fragmentationMethodId)).List<IonTypeFragmentationMethodPair>().Select(pair => pair.IonType).ToList();
        }



        /// <summary>
        /// Returns the water mass.
        /// </summary>
        /// <param name="massType">
        ///     Type of mass: monoisotopic or average.
        /// </param>
        public double GetWaterMass( MassType massType )
        {
            // A missing "water" row gives null, and GetMass then throws when it reads it.
            var waterMass = Session.Get<CommonMass>( "water" );
            return GetMass( waterMass, massType );
        }

        /// <summary>
        /// Returns the hydrogen mass.
        /// </summary>
        /// <param name="massType">
        ///     Type of mass: monoisotopic or average.
        /// </param>
        public double GetHydrogenMass( MassType massType )
        {
            var hydrogenMass = Session.Get<CommonMass>( "hydrogen" );
            return GetMass( hydrogenMass, massType );
        }

        /// <summary>
        /// Returns the proton mass.
        /// </summary>
        public double GetProtonMass()
        {
            // Only the monoisotopic value is returned; a missing row throws when the mass is read.
            return Session.Get< CommonMass >( "proton" ).MonoisotopicMass;
        }


        /// <summary>
        /// Returns the electron mass.
        /// </summary>
        public double GetElectronMass()
        {
            return Session.Get< CommonMass >( "electron" ).MonoisotopicMass;
        }


        /// <summary>
        /// Returns the neutron mass.
        /// </summary>
        public double GetNeutronMass()
        {
            return Session.Get< CommonMass >( "neutron" ).MonoisotopicMass;
        }


        /// <summary>
        /// Returns the isotope difference mass.
        /// </summary>
        public double GetIsotopeDifferenceMass()
        {
            return Session.Get< CommonMass >( "isotope_difference" ).MonoisotopicMass;
        }


        /// <summary>
        /// Given a CommonMass object and MassType determines what mass value to return.
        /// </summary>
        /// <param name="commonMass">
        ///     CommonMass object.
        /// </param>
        /// <param name="massType">
        ///     Type of mass: monoisotopic or average.
        /// </param>
        /// <returns>
        ///     Mass that is of the requested type (monoisotopic or average).
        /// </returns>
        private double GetMass( CommonMass commonMass, MassType massType )
        {
            // Any MassType other than these two throws.
            if ( massType == MassType.Monoisotopic )
            {
                return commonMass.MonoisotopicMass;
            }

            if ( massType == MassType.Average )
            {
                return commonMass.AverageMass;
            }

            throw new Exception( "Unknown mass type." );
        }


        /// <summary>
        /// Gets an element from the database given its atomic number.
        /// </summary>
        /// <param name="atomicNumber">Element atomic number.</param>
        /// <returns>The element.</returns>
        public IElement GetElement( int atomicNumber )
        {
            // A missing atomic number makes Get return null, and Map is then called on that null.
            return Session.Get<ElementNh>(atomicNumber).Map();
        }


        /// <summary>
        /// Gets an element from the database given its symbol.
        /// </summary>
        /// <param name="symbol">Element symbol.</param>
        /// <returns>The element.</returns>
        public IElement GetElement( string symbol )
        {
            // UniqueResult throws when more than one element has this symbol.
            return Session.CreateCriteria<ElementNh>().Add(Restrictions.Eq("Symbol", symbol)).UniqueResult<ElementNh>().Map();
        }


        /// <summary>
        /// Gets all elements in the database.
        /// </summary>
        /// <returns>The elements.</returns>
        public IEnumerable< IElement > GetElements()
        {
            return
                GetEnumerable<ElementNh>().Select(x => x.Map());
        }


        /// <summary>
        /// Returns a modification given its PSI-MOD database ID.
        /// </summary>
        /// <param name="psiModId">
        ///     PSI-MOD database ID.
        /// </param>
        public Modification GetModificationByPsiModId( int psiModId )
        {
            return Session.Get< Modification >( psiModId );
        }


        /// <summary>
        /// Returns a modification given its RESID.
        /// </summary>
        /// <param name="resid">
        ///     RESID.
        /// </param>
        public Modification GetModificationByResid( int resid )
        {
            // First throws when no modification has this RESID; with several matches, the one with
            // the lowest Source wins.
            return Session.CreateCriteria( typeof(Modification) ).Add( Restrictions.Eq( "Resid", resid ) ).AddOrder( Order.Asc( "Source" ) ).List< Modification >().First();
        }


        /// <summary>
        /// Returns a modification given its enumerable ID within its specific modification set.
        /// </summary>
        /// <param name="modification">
        ///     Modification identifier.
        /// </param>
        public IModification GetModification( IModificationIdentifier modification )
        {
            return GetModification( modification.ModificationSetId, modification.ModificationId );
        }


        public IModification GetModification( string modificationSetId, int id )
        {
            // A modification id is unique only within its modification set, so both are matched.
            return Session.QueryOver<Modification>()
                            .Where(x => x.ModificationSetId == modificationSetId)
                            .And(x => x.ModificationId == id).SingleOrDefault();
        }

        /// <summary>
        /// Explicit interface implementation that exposes the private GetModifications.
        /// </summary>
        IEnumerable< IModification > ICoreInformationProvider.GetModifications()
        {
            return GetModifications();
        }

        IEnumerable< IModification > IExtendedInformationProvider.GetModificationsForAminoAcid( IResidue aa )
        {
            return GetModificationsForAminoAcid( aa );
        }

        /// <summary>
        /// Only relationships whose first modification is in the given set are returned.
        /// </summary>
        public IEnumerable< ModificationRelationship > GetModificationRelationships( string modificationSetId, ModificationRelationshipType relationshipType )
        {
            return
                Session.QueryOver< ModificationRelationship >()
                       .Where( x => x.FirstModification.ModificationSetId == modificationSetId )
                       .And( x => x.RelationshipType == relationshipType ).List();
        }


        /// <summary>
        /// Returns SNP modification with a given symbol.
        /// </summary>
        /// <param name="symbol">
        ///     Symbol (letter).
        /// </param>
        public IModification GetSnpModification( char symbol )
        {
            // UniqueResult throws when more than one SNP modification has this origin.
            return
                Session.CreateCriteria( typeof (Modification) ).Add( Restrictions.Eq( "Origin", symbol ) ).Add( Restrictions.Eq( "IsSnp", true ) ).UniqueResult< Modification >();
        }

        /// <summary>
        /// Returns Removal modification with a given symbol.
        /// </summary>
        /// <param name="symbol">
        ///     Symbol (letter).
        /// </param>
        public IModification GetRemovalModification(char symbol)
        {
            return
                Session.CreateCriteria(typeof(Modification)).Add(Restrictions.Eq("Origin", symbol)).Add(
                    Restrictions.Eq("IsRemoval", true)).UniqueResult<Modification>();
        }


        // Database Finalization

        /// <summary>
        /// Load cell types into the repository.
        /// </summary>
        /// <param name="cellTypes">CellType objects.</param>
        public void LoadCellTypes( List< CellType > cellTypes )
        {
            SaveEnumerable( cellTypes );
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
