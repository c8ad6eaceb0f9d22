/*
 * Plain holder of a name, description and visibility flag, raising no change notifications.
 */
namespace FenvoVex.Model;

public class FeatureToggleGroup
{
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsVisible { get; set; }
}
