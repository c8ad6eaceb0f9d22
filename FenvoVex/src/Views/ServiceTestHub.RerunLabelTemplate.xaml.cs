/*
 * Builds the data template for the rerun-test label, styled by a resource found in the page's own
 * dictionary or, failing that, the application's.
 */
using FenvoVex.Model;
using FenvoVex.Controls;

using FenvoVex.Resx;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ServiceTestHub : BaseContentPage
{
    private DataTemplate CreateRerunTestLabelTemplate()
    {
        // The style lookup runs each time the template creates a label, and a missing key leaves
        // Style null.
        return new DataTemplate(() => new StaticLabel
        {
            FontAutoScalingEnabled = false,
            Text = LanguageResources.RerunTestUppercase,
            Style = (Style)LookupStaticResource("roundedSolidButtonLabel")
        });
    }

    private object LookupStaticResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // Application-level resources are checked only when the page's own lookup fails.
        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }
}
