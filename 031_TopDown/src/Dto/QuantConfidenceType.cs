/*
 * Lists quantification confidence levels, stored as the integers zero to three.
 */
namespace TopDown.Dto;

public enum QuantConfidenceType
{
    NoQuant = 0,
    Binary = 1,
    Filtered = 2,
    Omnibus = 3
}
