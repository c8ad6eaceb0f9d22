using FenvoVex.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HubSettingsPage : BaseContentPage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HubSettingsPage" /> class.
    /// </summary>
    public HubSettingsPage(HubSettingsPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>
    /// Performs an action on back button pressed action
    /// </summary>
    /// <returns>
    /// Always true, so the default back navigation is cancelled.
    /// </returns>
    protected override bool OnBackButtonPressed()
    {
        // The pattern check skips the command if the binding context was replaced.
        if (BindingContext is HubSettingsPageViewModel vm)
        {
            vm.NavigateBackToHubsCommand.Execute(null);
        }

        // Returning true cancels the default back navigation even when the binding context is not
        // the expected view model, so back does nothing then.
        return true;
    }
}
