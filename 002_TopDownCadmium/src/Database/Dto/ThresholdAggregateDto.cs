/*
 * One row per ThresholdEvent, holding its label, text, parameter and the count of ions it
 * affected. Id is the enum member's name, so an undefined value yields a null Id. Order is the
 * enum's numeric value, which keeps rows sortable in enum order.
 */
using SQLite;
using System;

namespace TopDown.Cadmium.Database.Dto
{
    [Table("ThresholdAggregate")]
    class ThresholdAggregateDto
    {
        public static ThresholdAggregateDto Create(
            ThresholdEvent thresholdEvent, string name, string description,
            string parameter, int count, bool isChargeAssignment)
        {
            return new ThresholdAggregateDto
            {
                Id = Enum.GetName(thresholdEvent),
                Name = name,
                Description = description,
                Parameter = parameter,
                Order = (int)thresholdEvent,
                Count = count,
                IsChargeAssignment = isChargeAssignment,
            };
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Parameter { get; set; }
        public int Order { get; set; }
        public int Count { get; set; }
        public bool IsChargeAssignment { get; set; }
    }
}
