/*
 * Maps data files and their scan headers, plus a second, lighter mapping of the same ScanHeader
 * table. DataFileMap owns its headers through a one-to-many on DataFileId, the column that
 * ScanHeaderMap writes through its DataFile reference. ScanHeaderMinimalMap reads the same columns
 * but keeps DataFileId as a plain number, so no DataFile is loaded. Changing a column in one
 * header map means changing it in the other.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class DataFileMap : ClassMap<DataFileNh>
    {
        public DataFileMap()
        {
            Table("DataFile");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.Creator);
            Map(x => x.CreationDate);
            Map(x => x.Name);
            Map(x => x.Description).Length(1024);
            Map(x => x.FilePath).Length(1024);
            // Cascade all-delete-orphan saves and deletes headers along with their file and
            // deletes any header removed from the collection; subselect fetch loads the headers
            // for every file returned by one query in a single extra query.
            HasMany(x => x.ScanHeaders).KeyColumn("DataFileId").Cascade.AllDeleteOrphan().Fetch.Subselect().Not.LazyLoad();
            Not.LazyLoad();
        }
    }

    internal sealed class ScanHeaderMap : ClassMap<ScanHeaderNh>
    {
        public ScanHeaderMap()
        {
            Table("ScanHeader");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            References(x => x.DataFile).Column("DataFileId").Index("IDX_scanHeaderUnique");
            Map(x => x.ScanIndex).Index("IDX_scanHeaderUnique");
            Map(x => x.RetentionTime).Index("IDX_scanHeaderUnique");
            Map(x => x.DetectionType).CustomType<NHibernate.Type.EnumType<InstrumentData.DetectionType>>().Not.Nullable();
            Map(x => x.Level);
            Map(x => x.FragmentationMz);
            Map(x => x.FragmentationMzLowerOffset);
            Map(x => x.FragmentationMzUpperOffset);
            Map(x => x.FragmentationMethodId);
            Map(x => x.FragmentationEnergy);
            Map(x => x.FragmentationReactionTime);
            Not.LazyLoad();
        }
    }

    internal sealed class ScanHeaderMinimalMap : ClassMap<ScanHeaderMinimalNh>
    {
        public ScanHeaderMinimalMap()
        {
            Table("ScanHeader");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            // This index name differs from IDX_scanHeaderUnique, so schema export from both maps
            // defines two indexes over the same three columns.
            Map(x => x.DataFileId).Column("DataFileId").Index("scanHeaderMinimalUnique");
            Map(x => x.ScanIndex).Index("scanHeaderMinimalUnique");
            Map(x => x.RetentionTime).Index("scanHeaderMinimalUnique");
            Map(x => x.DetectionType).CustomType<NHibernate.Type.EnumType<InstrumentData.DetectionType>>().Not.Nullable();
            Map(x => x.Level);
            Map(x => x.FragmentationMz);
            Map(x => x.FragmentationMzLowerOffset);
            Map(x => x.FragmentationMzUpperOffset);
            Map(x => x.FragmentationMethodId);
            Map(x => x.FragmentationEnergy);
            Map(x => x.FragmentationReactionTime);
            Not.LazyLoad();
        }
    }
}
