/*
 * Builds a data template whose label shows the delete-appliance text, styled by a key looked up in
 * the page's resources and then in the application's.
 */
using Microsoft.Maui.Controls;
using FenvoVex.Controls;
using FenvoVex.Resx;

namespace FenvoVex.Views
{
    public partial class HotWaterSettingsPage : BaseContentPage
    {
        private DataTemplate CreateDeleteHotWaterApplianceTemplate()
        {
            // The factory runs each time the template is inflated, so each use gets a new label.
            return new DataTemplate(() =>
            {
                var label = new StaticLabel
                {
                    Text = LanguageResources.DeleteHotWaterAppliance,
                };
                label.Style = FindStaticStyle("roundedSolidOutlineButtonLabel");
                return label;
            });
        }

        private Style FindStaticStyle(string key)
        {
            // A page entry wins over an application entry, and a value that is not a Style gives
            // null rather than falling through.
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
                return pageValue as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue as Style;

            return null;
        }
    }
}
