/*
 * Sets up the profile details page, giving its periods list a code-built item template and binding
 * the page to the injected view model.
 */
using FenvoVex.ViewModels;

namespace FenvoVex.Views;
using Microsoft.Maui.Controls.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]

public partial class ProfileDetailsPage : BaseContentPage
{
    public ProfileDetailsPage(ProfileDetailsPageViewModel vm)
    {
        InitializeComponent();
        // Must run after InitializeComponent, which creates periodsList from the XAML.
        periodsList.ItemTemplate = CreateHeatingProfilePeriodTemplate();
        BindingContext = vm;
    }
}
