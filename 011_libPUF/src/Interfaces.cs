using System;

namespace libPUF
{
    //This is a global interface for PUF database searching. It defines all the necessary procedures required during the search, to
    //make the program work. 

    //The procedures are split into different parts, each of which is used in a different search mode. This will allow certain sets of
    //procedures to be unimplemented or removed for certain search modes, or search implementation, possibily saving time, memory, and time
    //coding. Wich procedures the user wants to implement is up to them.

    //Note: All interface implementers will also need to implement the ID property, which is the unique (database) ID of each item,
    //and also allow the ability to compare to other IDs.
    //ID - Unique Identification value of an item.

    //Define search modes.
    /// <summary>
    /// The Search Type for puf-its
    /// </summary> 
    public enum SearchType
    {
        /// <summary>
        /// Members take the values 0 to 5 in declaration order, so inserting or reordering members
        /// changes the values of later ones.
        /// </summary>
        AbsoluteMass, 
        SingleProtein, 
        GRAM, 
        Biomarker,
        GRBM,
        SequenceTag
    };



    //Interface for hit properties and methods. All hit classes must implement this interface.
    /// <summary>
    /// Represents a generic hit from a search.
    /// </summary>
    /// <remarks> All hit classes must implement this interface.</remarks>
    public interface IHit : IComparable
    {
        /// <summary>
        /// ID(or GeneID) associated with the hit
        /// </summary>
        int ID { set; get; }

        /// <summary>
        /// Matching Accession for gene record in a database file
        /// </summary>
        double MatchingGeneID { set; get; }

        /// <summary>
        /// Find the matching sequence id
        /// </summary>
        Sequence MatchingSequence { set; get; }

        /// <summary>
        /// Description associated with the hit
        /// </summary>
        string Description { set; get; }

        /// <summary>
        /// Declared directly rather than inherited from IDisposable, so a using statement does not
        /// accept an IHit.
        /// </summary>
        void Dispose();
    }

    //Interface for parameters on single search.
    /// <summary>
    /// For every search type, a required set of parameters is created
    /// </summary>
    public interface ISearchParameters
    {
        /// <summary>
        /// Every parameter interface below derives from this one, so every parameter set carries
        /// fixed modifications.
        /// </summary>
        FixedModificationList FixedModificationList
        { get; set; }
        SingleProteinSearchParameters createSingleProteinSearchParameters(IHit hit);        //This procedure is run before most (all?) searches, allowing the hit information to be parsed in order to perform the search.
        void Dispose();
    }

    public interface ISpDatabase : ISearchParameters
    {
        Warehouse Database { get; set; }
        TerminalModificationList TerminalModificationList { get; set; }
    }

    /// <summary>
    /// is instance of FragParam, Spanned by: HitBioMarker
    /// </summary>
    public interface ISpFragment : ISearchParameters
    {
        Tolerance FragmentTolerance { get; set; }
        MassType FragmentMassType { get; set; }
        bool DeltaM { get; set; }
    }

    public interface ISpAbsoluteMass : ISpFragment, ISearchParameters
    {
        MassType IntactMassType { get; set; }
    }

    public interface ISpAbsoluteMassInput : ISpDatabase, ISearchParameters
    {
        Tolerance IntactTolerance { get; set; }
    }

    public interface ISpFilter : ISearchParameters
    {
        HitCriteria HitCriteria { get; set; }
    }

    public interface ISpPtmList : ISearchParameters
    {
        PTMList PTMList { get; set; }
    }
    
    public interface ISpDisulfide : ISearchParameters
    {
        bool Disulfide {get; set;}
    }

    

    public interface ISpGRInput : ISpDatabase, ISearchParameters
    {
        GeneIDList GeneIDList { get; set; }
        void SetParentForGeneIds(string parent);
    }

    public interface ISpMultiplexing : ISearchParameters
    {
        bool Multiplexing { get; set; }
        bool ITraq { get; set; }
    }

    /// <summary>
    /// The base list repeats interfaces already inherited through ISpAbsoluteMassInput and
    /// ISpAbsoluteMass. The repetition changes nothing: each member, such as FixedModificationList,
    /// is still implemented only once.
    /// </summary>
    public interface ISpBiomarker : ISpAbsoluteMassInput, ISpDatabase, ISearchParameters, ISpDisulfide, ISpAbsoluteMass, ISpFragment
    {
        bool NeuroPeptide { get; set; }
    }

    public enum Terminus { N, C };
    public enum MassType { monoisotopic, average };
    public enum MassUnit { Da, ppm };
    public enum FragmentationMethod { CID, ECD, IRMPD, HCD, ETD, UVPD, EThcD};
}
