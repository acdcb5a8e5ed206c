/*
 * Maps protein entries to the Entry table. An entry owns its isoforms and cross-references through
 * EntryId columns, with cascading saves and eager subselect loading. CrossReferenceNh is a stored
 * cross-reference whose identity is the pair of entry and identifier, which matches the composite
 * key in its map.
 */
using FluentNHibernate.Mapping;
using TopDown.Proteomics;

namespace TopDown.Database.ProteoformMapping
{
    public sealed class ProteinEntryNhMap : ClassMap<ProteinEntryNh>
    {
        #region Public Constructors

        public ProteinEntryNhMap()
        {
            Table("Entry");

            Id(x => x.Id).GeneratedBy.HiLo("100");

            Map(x => x.UniProtId);
            Map(x => x.AccessionNumber);
            Map(x => x.Description);
            Map(x => x.TaxonId);
            Map(x => x.PriorWeight);

            // Cascade.All saves, updates and deletes isoforms together with their entry. Subselect
            // fetching loads the isoforms of all entries from one query in a single extra query.
            HasMany<ProteinIsoformNh>(x => x.Isoforms)
                .KeyColumn("EntryId")
                .Cascade.All()
                .Fetch.Subselect()
                .Not.LazyLoad();

            HasMany<CrossReferenceNh>(x => x.CrossReferences)
                .KeyColumn("EntryId")
                .Cascade.All()
                .Fetch.Subselect()
                .Not.LazyLoad();

            Not.LazyLoad();
        }
        #endregion Public Constructors
    }

    public class CrossReferenceNh
    {
        #region Public Methods

        /// <summary>
        /// Sets the owning entry, which forms half of the composite key, and copies the identifier
        /// and abbreviation from the source.
        /// </summary>
        public static CrossReferenceNh Wrap(IProteinDatabaseCrossReference crossReference, ProteinEntryNh entry)
        {
            return new CrossReferenceNh
            {
                Entry = entry,
                Identifier = crossReference.Identifier,
                Abbreviation = crossReference.Abbreviation
            };
        }

        #endregion Public Methods

        #region Public Properties

        public int Id { get; set; }
        public ProteinEntryNh Entry { get; set; }
        public string Identifier { get; set; }
        public string Abbreviation { get; set; }
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Equality follows the composite key, and Abbreviation is ignored. NHibernate needs Equals
        /// and GetHashCode overridden on a class used as a composite id.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is CrossReferenceNh)
            {
                CrossReferenceNh that = obj as CrossReferenceNh;
                // Entry is compared by reference, so two separately loaded objects for the same
                // entry row compare as unequal.
                return ((object)this.Entry == (object)that.Entry) && (this.Identifier == that.Identifier);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Entry and Identifier must both be set before hashing, or this throws.
            return Entry.GetHashCode() ^ Identifier.GetHashCode();
        }

        #endregion Public Methods
    }

    public sealed class ProteinDatabaseCrossReferenceNhMap : ClassMap<CrossReferenceNh>
    {
        public ProteinDatabaseCrossReferenceNhMap()
        {
            Table("CrossReference");

            // The row key is EntryId plus Identifier, so one entry can hold a given identifier
            // only once.
            CompositeId()
                .KeyReference(x => x.Entry, "EntryId")
                .KeyProperty(x => x.Identifier, "Identifier");
            
            Map(x => x.Abbreviation);

            Not.LazyLoad();
        }
    }
}
