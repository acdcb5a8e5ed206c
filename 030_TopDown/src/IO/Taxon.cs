/*
 * Holds one taxon record as read-only values: an id, scientific and common names, a rank, an
 * annotated flag and the id of its parent taxon.
 */
using TopDown.Proteomics;

namespace TopDown.IO
{
    public class Taxon : ITaxon
    {
        /// <summary>
        /// For NHibernate, which fills the stored members in after construction.
        /// </summary>
        private Taxon()
        {
        }

        /// <summary>
        /// Every value is fixed here; the properties have no setters, so a taxon cannot be changed
        /// after it is built.
        /// </summary>
        public Taxon(int id, string scientificName, string commonName, string rank, bool annotated, int parentId)
        {
            Id = id;
            ScientificName = scientificName;
            CommonName = commonName;
            Rank = rank;
            Annotated = annotated;
            ParentId = parentId; 
        }

        public int Id { get; }
        public string ScientificName { get; }
        public string CommonName { get; }
        public string Rank { get; }
        public bool Annotated { get; }
        /// <summary>
        /// Only the parent's id is kept, not a reference, so moving up the hierarchy means looking
        /// the parent up by this id.
        /// </summary>
        public int ParentId { get; }
    }
}
