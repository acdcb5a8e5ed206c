/*
 * Maps IonType eagerly, with each field in its own column: its short name, ion pair and terminus
 * enums, monoisotopic and average shifts, and base and custom addition and subtraction formulas.
 */
using FluentNHibernate;
using FluentNHibernate.Mapping;
using NHibernate.Type;
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;

namespace TopDown.Database.ProteomicsDataSet
{
    public class IonTypeMap: ClassMap<IonType>
    {
        public IonTypeMap()
        {
            Id(x => x.Id)
                .Column("Id");
            Map(x => x.ShortName);
            // Both enum properties go through NHibernate's EnumType for their enum, so the values
            // in stored rows depend on that enum's definition.
            Map(x => x.IonPair)
                .CustomType<EnumType<IonPair>>();
            Map(x => x.Terminus)
                .CustomType<EnumType<Terminus>>();
            Map(x => x.MonoisotopicShift);
            Map(x => x.AverageShift);
            Map(x => x.BaseAdditionFormula);
            Map(x => x.BaseSubtractFormula);
            Map(x => x.CustomAdditionFormula);
            Map(x => x.CustomSubtractFormula);
            Not.LazyLoad();
        }
    }
}
