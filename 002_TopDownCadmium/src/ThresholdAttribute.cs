/*
 * Allowed on fields only. ThresholdAggregator reads Name, Description and Parameter from it on
 * ThresholdEvent members.
 */
namespace TopDown.Cadmium
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ThresholdAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Parameter { get; set; }

        public ThresholdAttribute()
        {

        }
    }
}
