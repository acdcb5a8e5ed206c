using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;
using TopDown.InstrumentData;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Project Value to Data File bridge table
    /// </summary>
    internal sealed class ProjectCategoryValueToDataFileNh
    {
        /// <summary>
        /// Creates a ProjectCategoryValuetDataFile with nothing
        /// </summary>
        public ProjectCategoryValueToDataFileNh()
        {
        }

        /// <summary>
        /// Creates a ProjectCategoryValueToDataFileNh using a nh Value and nh project
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dataFile"></param>
        public ProjectCategoryValueToDataFileNh(ProjectCategoryValue value, DataFileNh dataFile)
        {
            // The category value is stored in the property named Level.
            Level = value;
            DataFile = dataFile;
        }

        /// <summary>
        /// Gets or sets the data file
        /// </summary>
        public DataFileNh DataFile { get; set; }

        /// <summary>
        /// Gets or sets the project category value
        /// </summary>
        public ProjectCategoryValue Level { get; set; }

        /// <summary>
        /// Compares two objects to verify if they are equal
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality requires the very same DataFile and value instances, not equal ids, so a
            // pair loaded in another session does not match one built here.
            if (obj is ProjectCategoryValueToDataFileNh)
            {
                var thatPair = (ProjectCategoryValueToDataFileNh)obj;
                return ReferenceEquals(DataFile, thatPair.DataFile) && ReferenceEquals(Level, thatPair.Level);
            }
            return false;
        }

        /// <summary>
        /// Returns hash code
        /// </summary>
        public override int GetHashCode()
        {
            // Throws when either reference is null, so both must be set before the pair goes into
            // a hashed set or is hashed by the session.
            return DataFile.GetHashCode() ^ Level.GetHashCode();
        }
    }

    /// <summary>
    /// Provides a bridge between the ProjectCategoryValue id and the DataFile id
    /// </summary>
    internal sealed class ProjectCategoryValueToDataFileMap : ClassMap<ProjectCategoryValueToDataFileNh>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectCategoryValueToDataFileMap"/> class.
        /// </summary>
        public ProjectCategoryValueToDataFileMap()
        {
            Table("ProjectCategoryValueToDataFile");
            // The key is (DataFileId, ProjectCategoryValueId), so a file can hold a given value
            // only once; composite keys rely on the Equals and GetHashCode above.
            CompositeId()
                .KeyReference(x => x.DataFile,"DataFileId")
                .KeyReference(x => x.Level,"ProjectCategoryValueId");
            Not.LazyLoad();
        }
    }
}
