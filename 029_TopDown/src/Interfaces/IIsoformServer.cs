using System;
using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Isoform databases can be selected by name, by taxon with a reviewed-only flag, or by taxon
    /// and accession.
    /// </summary>
    public interface IIsoformServer : IDisposable
    {
        /// <summary>
        /// Determines whether the specified Sequence DB has isoforms.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// 	<c>true</c> if the specified name has isoforms; otherwise, <c>false</c>.
        /// </returns>
        bool HasIsoforms(string name);
        /// <summary>
        /// Determines whether the specified Sequence DB has isoforms.
        /// </summary>
        /// <param name="taxonId">The taxon id.</param>
        /// <param name="reviewedOnly">if set to <c>true</c> [reviewed only].</param>
        /// <returns>
        /// 	<c>true</c> if the specified taxon id has isoforms; otherwise, <c>false</c>.
        /// </returns>
        bool HasIsoforms(int taxonId, bool reviewedOnly);
        /// <summary>
        /// Determines whether the specified Sequence DB has isoforms.
        /// </summary>
        /// <param name="taxonId">The taxon id.</param>
        /// <param name="accession">The accession.</param>
        /// <returns>
        /// 	<c>true</c> if the specified accession has isoforms; otherwise, <c>false</c>.
        /// </returns>
        bool HasIsoforms(int taxonId, string accession);

        /// <summary>
        /// Gets the isoforms for the specified sequence DB.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        IIsoformProvider GetIsoforms(string name);
        /// <summary>
        /// Gets the isoforms for the specified sequence DB.
        /// </summary>
        /// <param name="taxonId">The taxon id.</param>
        /// <param name="reviewedOnly">if set to <c>true</c> [reviewed only].</param>
        /// <returns></returns>
        IIsoformProvider GetIsoforms(int taxonId, bool reviewedOnly);
        /// <summary>
        /// Gets the isoforms for the specified accession.
        /// </summary>
        /// <param name="taxonId">The taxon id.</param>
        /// <param name="accession">The accession.</param>
        /// <returns></returns>
        IIsoformProvider GetIsoforms(int taxonId, string accession);

        /// <summary>
        /// Adds the specified isoforms to our database.
        /// </summary>
        /// <param name="name">The name of the target where we will add these isoforms</param>
        /// <param name="isoforms">The isoforms.</param>
        void SaveIsoforms(string name, IEnumerable<ProteinIsoform> isoforms);
        
        /// <summary>
        /// Adds the specified isoforms to our iso database.
        /// </summary>
        /// <param name="taxonId">The taxon id.</param>
        /// <param name="reviewedOnly">if set to <c>true</c> reviewed only.</param>
        /// <param name="isoforms">The isoforms.</param>
        void SaveIsoforms(int taxonId, bool reviewedOnly, IEnumerable<ProteinIsoform> isoforms);

        /// <summary>
        /// Saves the isoforms.
        /// </summary>
        /// <param name="taxonId">The taxon id.</param>
        /// <param name="reviewedOnly">if set to <c>true</c> [reviewed only].</param>
        /// <param name="provider">The provider.</param>
        void SaveIsoforms(int taxonId, bool reviewedOnly, IIsoformProvider provider);
    }
}
