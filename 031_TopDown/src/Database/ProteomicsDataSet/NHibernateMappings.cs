/*
 * Fluent NHibernate class maps that tell NHibernate how to store mass values, modification
 * relationships, project categories, search targets, neutral masses with their charge-state
 * observations, spectra with their data arrays and scan-header links, data files, cell types and
 * scan headers, plus the wrapper classes some of them persist. Every map turns off lazy loading
 * for its entity and collections, so loads return fully populated objects rather than proxies.
 * Collections marked Fetch.Subselect load the children of all loaded parents in one extra query.
 * Two maps share the ScanHeader table: one holds a DataFileNh reference, the other a plain
 * DataFileId.
 */
using FluentNHibernate.Mapping;
using NHibernate.Type;
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Database.NHibernateEntities;
using TopDown.Digestion;
using TopDown.Database;
using TopDown.Database.ProteomicsDataSet;
using TopDown.InstrumentData;
using TopDown.Results;

namespace TopDown.Database.ProteomicsDataSet
{
    internal sealed class CommonMassMap : ClassMap<CommonMass>
    {
        #region Constructors

        public CommonMassMap()
        {
            Id(x => x.Id);
            Map(x => x.MonoisotopicMass);
            Map(x => x.AverageMass);

            Not.LazyLoad();
        }

        #endregion
    }

    internal sealed class ModificationRelationshipMap : ClassMap<ModificationRelationship>
    {
        public ModificationRelationshipMap()
        {
            // The key is the pair of referenced modifications, each joined through two columns
            // (set id and modification id), so one row, and one relationship type, exists per
            // ordered pair.
            CompositeId()
                .KeyReference(x => x.FirstModification, "FirstModificationSetId", "FirstModificationId")
                .KeyReference(x => x.SecondModification, "SecondModificationSetId", "SecondModificationId");

            Map(x => x.RelationshipType).CustomType<ModificationRelationshipType>();

            Not.LazyLoad();
        }
    }

    internal sealed class ProjectCategoryMap : ClassMap<ProjectCategory>
    {
        #region Constructors

        public ProjectCategoryMap()
        {
            // HiLo with a max lo of 100 hands out ids in blocks, so ids have gaps and are not in
            // insertion order; the same holds for every HiLo map below.
            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.Name);
            Map(x => x.Description);
            // Cascade.None means saving or deleting a category leaves its values alone; they must
            // be saved on their own. The key column ProjectCategoryId is the same one the value's
            // Category reference maps, and this side is not Inverse, so both sides can write it.
            HasMany(x => x.CategoryValues).KeyColumn("ProjectCategoryId").Cascade.None().Not.LazyLoad();
            Map(x => x.Level);
            Map(x => x.Active);

            Not.LazyLoad();
        }

        #endregion
    }

    internal sealed class ProjectCategoryValueMap : ClassMap<ProjectCategoryValue>
    {
        #region Constructors

        public ProjectCategoryValueMap()
        {
            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.Name);
            Map(x => x.Active);

            // Shares the ProjectCategoryId column with the parent's CategoryValues collection key.
            References(x => x.Category).Column("ProjectCategoryId");

            Not.LazyLoad();
        }

        #endregion
    }

    /// <summary>
    /// One row links a category value to a data file. It is persisted with a composite key, and
    /// NHibernate needs composite-key classes to override Equals and GetHashCode.
    /// </summary>
    internal sealed class ProjectCategoryValueToDataFileNh
    {
        /// <summary>
        /// Parameterless constructor used when NHibernate builds instances from rows.
        /// </summary>
        public ProjectCategoryValueToDataFileNh() { }

        public ProjectCategoryValueToDataFileNh(ProjectCategoryValue value, DataFileNh dataFile)
        {
            Level = value;
            DataFile = dataFile;
        }

        public DataFileNh DataFile { get; set; }

        public ProjectCategoryValue Level { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is ProjectCategoryValueToDataFileNh)
            {
                ProjectCategoryValueToDataFileNh c = obj as ProjectCategoryValueToDataFileNh;
                // Equality is by instance identity of both members, so two links match only when
                // they hold the very same DataFile and Level objects; separately loaded copies of
                // the same rows compare unequal.
                return ReferenceEquals(DataFile, c.DataFile) && ReferenceEquals(Level, c.Level);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Both DataFile and Level must be set before hashing; a default-constructed instance
            // throws a NullReferenceException here.
            return DataFile.GetHashCode() ^ Level.GetHashCode();
        }
    }

    internal sealed class ProjectCategoryValueToDataFileMap : ClassMap<ProjectCategoryValueToDataFileNh>
    {
        #region Constructors

        public ProjectCategoryValueToDataFileMap()
        {
            Table("ProjectCategoryValueToDataFile");

            // The two foreign keys form the whole key and there are no other columns, so each
            // (data file, category value) pair is stored at most once.
            CompositeId()
                .KeyReference(x => x.DataFile, "DataFileId")
                .KeyReference(x => x.Level, "ProjectCategoryValueId");

            Not.LazyLoad();
        }

        #endregion
    }

    internal sealed class SearchTargetMap : ClassMap<SearchTarget>
    {
        #region Constructors

        public SearchTargetMap()
        {
            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.TaxonId);
            Map(x => x.Accession).Nullable();
            Map(x => x.CustomKey).Nullable();
            // CustomText gets a length of 1000; Accession and CustomKey above may be null.
            Map(x => x.CustomText).Length(1000);
            Map(x => x.Name);
            Map(x => x.Version);
            Map(x => x.ReviewedOnly);
            Map(x => x.Active);

            Not.LazyLoad();
        }

        #endregion
    }

    /// <summary>
    /// Stores the processing run as a plain ProcessingRunId integer, not as a reference, so saving
    /// a neutral mass never loads or cascades to a run.
    /// </summary>
    internal class NeutralMassNh : TopDown.InstrumentData.INeutralMassSummary
	{
        /// <summary>
        /// Only Id is set; the values are zero, MassType is its default and ChargeStateObservations
        /// is null.
        /// </summary>
        public static NeutralMassNh CreateDummy(int id)
        {
            return new NeutralMassNh {Id = id};
        }

        /// <summary>
        /// Copies the scalar values and the source Id and adds the run id. ChargeStateObservations
        /// is left null; observations are built separately with ChargeStateObservationNh.Wrap,
        /// which takes this wrapper as their parent.
        /// </summary>
        public static NeutralMassNh Wrap(TopDown.InstrumentData.NeutralMass neutralMass, int processingRunId)
        {
            return new NeutralMassNh
            {
                Id = neutralMass.Id,
                ProcessingRunId = processingRunId,
                Mass = neutralMass.Mass,
                Intensity = neutralMass.Intensity,
                Score = neutralMass.Score,
                MassType = neutralMass.MassType
            };
        }

        public int Id { get; set; }
        public int ProcessingRunId { get; set; }

        public double Mass { get; set; }
        public double Intensity { get; set; }
        public double Score { get; set; }
        public MassType MassType { get; set; }

        public ICollection<ChargeStateObservationNh> ChargeStateObservations { get; set; }

        public INeutralMassSummary Clone()
        {
            // MemberwiseClone is shallow, so the clone's ChargeStateObservations is cleared: it
            // neither shares the original's collection nor takes over its observation rows when
            // saved. Resetting Id to 0 makes the clone count as unsaved, so
            // it gets a new HiLo id when it is stored.
            var c = (NeutralMassNh) MemberwiseClone();
            c.ChargeStateObservations = null;
            c.Id = 0;
            return c;
        }
    }

    internal sealed class NeutralMassMap : ClassMap<NeutralMassNh>
    {
        #region Constructors

        public NeutralMassMap()
        {
            Table("NeutralMass");

            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.Mass);
            Map(x => x.Intensity);
            Map(x => x.Score);
            Map(x => x.MassType).CustomType<EnumType<MassType>>();
            Map(x => x.ProcessingRunId).Column("ProcessingRunId");

		    // Keyed by NeutralMassId, the column that ChargeStateObservationMap's NeutralMass
		    // reference also maps; no cascade is declared here, so observations are saved on their
		    // own.
		    HasMany(x => x.ChargeStateObservations).KeyColumn("NeutralMassId").Fetch.Subselect()
			    .Not.LazyLoad();

		    Not.LazyLoad();
        }

        #endregion
    }

	internal class ChargeStateObservationNh
	{
		/// <summary>
		/// Reads chargeStateObservation.Spectrum.Id, so Spectrum must be non-null. The spectrum is
		/// kept only as an id, while the parent neutral mass is kept as an object.
		/// </summary>
		public static ChargeStateObservationNh Wrap(NeutralMassNh neutralMass, 
			TopDown.InstrumentData.ChargeStateObservation chargeStateObservation)
		{
			return new ChargeStateObservationNh
			{
				Id = chargeStateObservation.Id,
				SpectrumId = chargeStateObservation.Spectrum.Id,
				NeutralMass = neutralMass,
				Mz = chargeStateObservation.Mz,
				MzError = chargeStateObservation.MzError,
				Charge = chargeStateObservation.Charge,
				Intensity = chargeStateObservation.Intensity,
				Score = chargeStateObservation.Score,
				MassType = chargeStateObservation.MassType
			};
		}

		public int Id { get; set; }
		public int SpectrumId  { get; set; }
		/// <summary>
		/// The private setter leaves Wrap and NHibernate, which sets it by reflection, as the only
		/// ways to assign the parent.
		/// </summary>
		public NeutralMassNh NeutralMass  { get; private set; }

		public double Mz  { get; set; }
		public double MzError  { get; set; }
		public int Charge  { get; set; }
		public double Score  { get; set; }
		public double Intensity  { get; set; }
		public MassType MassType  { get; set; }
	}

	internal sealed class ChargeStateObservationMap : ClassMap<ChargeStateObservationNh>
	{
		#region Constructors

		public ChargeStateObservationMap()
		{
			Table("ChargeStateObservation");

			Id(x => x.Id).GeneratedBy.HiLo("100");
			// SpectrumId is a plain indexed integer rather than a reference to SpectrumNh, so
			// loading observations does not load spectra.
			Map(x => x.SpectrumId).Index("ChargeStateObservation_Spectrum_Index");
			// Loads the parent neutral mass eagerly through NeutralMassId, indexed for lookups by
			// mass.
			References(x => x.NeutralMass).Column("NeutralMassId").Index("ChargeStateObservation_NeutralMass_Index")
				.Not.LazyLoad();
			Map(x => x.Mz);
			Map(x => x.MzError);
			Map(x => x.Charge);
			Map(x => x.Score);
			Map(x => x.Intensity);
			Map(x => x.MassType).CustomType<EnumType<MassType>>();

			Not.LazyLoad();
		}

		#endregion
	}

    internal sealed class SpectrumMap : ClassMap<SpectrumNh>
    {
        #region Constructors

        public SpectrumMap()
        {
            Table("Spectrum");

            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.ProcessingRunId).Column("ProcessingRunId");
            Map(x => x.FragmentationMethodId);
            Map(x => x.Level);
            Map(x => x.DetectionType).CustomType<EnumType<DetectionType>>().Not.Nullable();
            // Inverse means this side does not write the ScanHeaderToSpectrum rows. Adding a
            // header to ScanHeaders alone adds no link. Cascade.SaveUpdate still saves the
            // headers themselves along with the spectrum, but does not delete them.
            HasManyToMany(x => x.ScanHeaders).Table("ScanHeaderToSpectrum")
                .ParentKeyColumn("SpectrumId").ChildKeyColumn("ScanHeaderId")
                .Inverse().Not.LazyLoad().Fetch.Subselect().Cascade.SaveUpdate();
            
            // Keyed by SpectrumId, the column that SpectrumDataArrayMap's Spectrum reference maps;
            // with no cascade declared, data arrays must be saved on their own.
            HasMany(x => x.DataArrays).KeyColumn("SpectrumId").Fetch.Subselect()
                .Not.LazyLoad();

            Not.LazyLoad();
        }

        #endregion
    }

    internal sealed class SpectrumDataArrayMap : ClassMap<SpectrumDataArrayNh>
    {
        #region Constructors

        public SpectrumDataArrayMap()
        {
            Table("SpectrumDataArray");

            Id(x => x.Id).GeneratedBy.HiLo("100");
            // The index on SpectrumId serves lookups of a spectrum's arrays and the subselect
            // fetch above.
            References(x => x.Spectrum).Column("SpectrumId").Index("spectrumdata_spectrum_index");
            Map(x => x.DataArrayType).CustomType<EnumType<DataArrayType>>();
            Map(x => x.Data);
            Map(x => x.Compression).CustomType<EnumType<Compression>>();
            Map(x => x.BinaryDataType).CustomType<EnumType<MassSpectrometry.BinaryDataType>>();

            Not.LazyLoad();
        }

        #endregion
    }

    /// <summary>
    /// Maps the ScanHeaderToSpectrum link table as its own entity with a HiLo id, so link rows can
    /// be written directly; the scan header is stored only as a non-null ScanHeaderId integer.
    /// </summary>
    internal sealed class ScanHeaderToSpectrumMap : ClassMap<ScanHeaderToSpectrumNh>
    {
        #region Constructors

        public ScanHeaderToSpectrumMap()
        {
            Table("ScanHeaderToSpectrum");

            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.ScanHeaderId).Index("ScanHeaderToSpectrum_ScanHeader_Index").Not.Nullable();
            References(x => x.Spectrum).Column("SpectrumId").Index("ScanHeaderToSpectrum_Spectrum_Index")
                .Not.LazyLoad();

            Not.LazyLoad();
        }

        #endregion
    }

    internal sealed class DataFileMap : ClassMap<DataFileNh>
    {
        #region Constructors

        public DataFileMap()
        {
            Table("DataFile");

            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.Creator);
            Map(x => x.CreationDate);
            Map(x => x.Name);
            Map(x => x.Description).Length(1024);
            Map(x => x.FilePath).Length(1024);
            Map(x => x.Status).CustomType<EnumType<DataFileStatus>>().Not.Nullable();
            Map(x => x.HasError).Not.Nullable();
            Map(x => x.ErrorMessage).Length(1024);
            // References the cell type through CellTypeId; nothing here makes it required.
            References(x => x.CellType).Column("CellTypeId");
            Map(x => x.Active);

            // AllDeleteOrphan saves and deletes scan headers with their data file, and deletes a
            // header once it is removed from this collection. DataFileId matches ScanHeaderMap's
            // DataFile reference column.
            HasMany(x => x.ScanHeaders).KeyColumn("DataFileId").Cascade.AllDeleteOrphan().Fetch.Subselect()
                .Not.LazyLoad();

            Not.LazyLoad();
        }

        #endregion
    }

    internal sealed class CellTypeMap : ClassMap<CellType>
    {
        #region Constructors

        public CellTypeMap()
        {
            // Assigned means NHibernate generates no id: the caller must set Id before saving a
            // cell type.
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.Name);

            Not.LazyLoad();
        }

        #endregion
    }

    internal sealed class ScanHeaderMap : ClassMap<ScanHeaderNh>
    {
        #region Constructors

        public ScanHeaderMap()
        {
            Table("ScanHeader");

            Id(x => x.Id).GeneratedBy.HiLo("100");
            // DataFileId, ScanIndex and RetentionTime share one index name, so schema generation
            // builds a single composite index over the three columns; no Unique() is declared.
            References(x => x.DataFile).Column("DataFileId").Index("IDX_scanHeaderUnique");
            Map(x => x.ScanIndex).Index("IDX_scanHeaderUnique");
            Map(x => x.RetentionTime).Index("IDX_scanHeaderUnique");
            Map(x => x.DetectionType).CustomType<EnumType<DetectionType>>().Not.Nullable();
            Map(x => x.Level);
            Map(x => x.FragmentationMz);
            Map(x => x.FragmentationMethodId);
            Map(x => x.FragmentationEnergy);

            Not.LazyLoad();
        }
        #endregion
    }

    /// <summary>
    /// A second map onto the ScanHeader table that holds DataFileId as an integer, so headers can
    /// be read or written without loading a DataFileNh. Its columns must stay in step with
    /// ScanHeaderMap. Its index has a different name, so schema generation creates a second index
    /// over the same three columns.
    /// </summary>
    internal sealed class ScanHeaderMinimalMap : ClassMap<ScanHeaderMinimalNh>
    {
        #region Constructors

        public ScanHeaderMinimalMap()
        {
            Table("ScanHeader");

            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.DataFileId).Column("DataFileId").Index("scanHeaderMinimalUnique");
            Map(x => x.ScanIndex).Index("scanHeaderMinimalUnique");
            Map(x => x.RetentionTime).Index("scanHeaderMinimalUnique");
            Map(x => x.DetectionType).CustomType<EnumType<DetectionType>>().Not.Nullable();
            Map(x => x.Level);
            Map(x => x.FragmentationMz);
            Map(x => x.FragmentationMethodId);
            Map(x => x.FragmentationEnergy);

            Not.LazyLoad();
        }
        #endregion
    }
}
