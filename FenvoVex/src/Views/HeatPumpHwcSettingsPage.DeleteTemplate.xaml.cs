using FenvoVex.Controls;
using FenvoVex.Resx;
using Microsoft.Maui.Controls;

namespace FenvoVex.Views
{
    /// <summary>
    /// Maintains the business logic associated with the page on which users can edit hot water related settings specific to their heat pumps.
    /// </summary>
    public partial class HeatPumpHwcSettingsPage
    {
        #region HOT WATER GRID

        private DataTemplate CreateDeleteHotWaterApplianceTemplate()
        {
            // The factory runs once per realized entry, so every entry gets its own label
            // instance.
            return new DataTemplate(() =>
            {
                // The page's own style wins; the app-level lookup throws if neither dictionary
                // holds the key.
                var label = new StaticLabel
                {
                    FontAutoScalingEnabled = false,
                    Text = LanguageResources.DeleteHotWaterAppliance,
                    Style = (Style)(Resources.TryGetValue("roundedSolidOutlineButtonLabel", out var style)
                        ? style
                        : Application.Current!.Resources["roundedSolidOutlineButtonLabel"])
                };

                // Screen readers skip the label and everything inside it.
                AutomationProperties.SetExcludedWithChildren(label, true);

                return label;
            });
        }
        #endregion
    }
}
