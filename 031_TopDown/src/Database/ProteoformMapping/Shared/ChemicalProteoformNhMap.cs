using FluentNHibernate.Mapping;
using System;
using TopDown.Chemistry;
using TopDown.Database;
using TopDown.Digestion;

// This project is specifically built for NHibernate, and due to the odd coding style of NHibernate, we are going to
// break our code standards.
//
// NHibernate requires property access - this means that getters must be public available and not private.
// NHibernate require virtual methods - this means that all methods must be marked as virtual. Otherwise there will be
// no linkage between the SQL tables and access to the methods.

namespace TopDown.Database.ProteoformMapping.Shared
{
    public class ChemicalProteoformNhMap : ClassMap<ChemicalProteoformNh>
    {
        public ChemicalProteoformNhMap()
        {
            Table("ChemicalProteoform");

            // HiLo ids with a max_lo of 100 let whole batches of proteoforms be given ids in
            // memory before they are flushed.
            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.MonoisotopicMass);
            Map(x => x.AverageMass);
            // The index serves lookups by modification hash; equal hashes need not mean equal
            // proteoforms, so a match still has to be checked against the modifications
            // themselves.
            Map(x => x.HashCode).Column("ModificationHash").Index("proteoform_hashcode_index"); // for fast retrieval of the exact proteoform; hashcode is calculated based on the modifications on the proteoform;

            // Subselect fetching loads the children of every proteoform from one query in a second
            // statement, instead of one query per proteoform.
            HasMany(x => x.BiologicalProteoforms).KeyColumn("ChemicalProteoformId").Fetch.Subselect().Not.LazyLoad();
            // Both child collections are loaded eagerly, so reading a proteoform always brings its
            // modifications along.
            HasMany(x => x.Modifications).KeyColumn("ChemicalProteoformId").Fetch.Subselect().Not.LazyLoad();

            // Terminal modifications are stored as plain id columns rather than references, so
            // they are not loaded or cascaded with the proteoform.
            Map(x => x.NTerminalModificationSetId);
            Map(x => x.NTerminalModificationId);
            Map(x => x.CTerminalModificationSetId);
            Map(x => x.CTerminalModificationId);

            Not.LazyLoad(); // Forces full object load at first access
        }
    }
}
