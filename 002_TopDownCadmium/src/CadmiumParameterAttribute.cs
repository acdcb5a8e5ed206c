/*
 * Attribute carrying metadata for a parameter: name, description, parameter string, value type and
 * decimal places.
 */
namespace TopDown.Cadmium;
public class CadmiumParameterAttribute : Attribute
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string Parameter { get; set; }
    public Type Type { get; set; }
    public int DecimalPlaces { get; set; }
}
