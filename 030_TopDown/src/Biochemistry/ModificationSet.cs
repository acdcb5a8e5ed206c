using System.Text.Json.Serialization;

namespace TopDown.Biochemistry
{
    [System.Serializable]
    public class ModificationSet : IModificationSet
    {
        /// <summary>
        /// For NHibernate, which fills the stored members in after construction.
        /// </summary>
        private ModificationSet()
        {
        }

        [JsonConstructor]
        public ModificationSet(string id, string description, string homeUrl, string modificationUrl)
        {
            Id = id;
            Description = description;
            HomeUrl = homeUrl;
            ModificationUrl = modificationUrl;
        }

        public ModificationSet(IModificationSet set)
        {
            Id = set.Id;
            Description = set.Description;
            HomeUrl = set.HomeUrl;
            ModificationUrl = set.ModificationUrl;
        }

        public string Id { get; }

        public string Description { get; }

        public string HomeUrl { get; }

        /// <summary>
        /// Format string of one modification's page; {0} takes the modification id.
        /// </summary>
        public string ModificationUrl { get; }
    }
}
