/*
 * Builds the delete button's label, with its text bound to DeleteButtonText and its style looked
 * up by key.
 */
using FenvoVex.Controls;
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls;

namespace FenvoVex.Views;

public partial class HubSettingsPage : BaseContentPage
{
    object LoadDeleteButtonLabelTemplate()
    {
        var label = new StaticLabel();
        label.SetValue(Label.FontAutoScalingEnabledProperty, false);
        label.SetBinding(Label.TextProperty, new Binding(nameof(HubSettingsPageViewModel.DeleteButtonText)));
        label.Style = FindStyle("roundedSolidOutlineButtonLabel");
        // Screen readers skip this label and its children.
        AutomationProperties.SetExcludedWithChildren(label, true);
        return label;
    }

    Style FindStyle(string key)
    {
        // Page resources are checked before application resources. If neither level holds a Style
        // under the key, the result is null.
        if (Resources.TryGetValue(key, out var value) && value is Style pageStyle)
            return pageStyle;
        if (Application.Current?.Resources.TryGetValue(key, out value) == true && value is Style appStyle)
            return appStyle;
        return null;
    }
}
