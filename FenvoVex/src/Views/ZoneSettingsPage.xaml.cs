/*
 * A MAUI page receives its view model through the constructor, binds it, and sends hardware back
 * presses to that view model's navigate-back command.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
[XamlFilePath("Views/ZoneSettingsPage.xaml")]
public partial class ZoneSettingsPage : BaseContentPage
{
    public ZoneSettingsPage(ZoneSettingsPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override bool OnBackButtonPressed()
    {
        (BindingContext as ZoneSettingsPageViewModel)?.NavigateBackToZoneCommand.Execute(null);
        // Returning true marks the press as handled, so the default back navigation does not run.
        return true;
    }
}
