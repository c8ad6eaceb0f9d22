/*
 * Builds the appliance details page: loads its compiled XAML, sets the test summary list's item
 * template, then binds the page to the view model it receives.
 */
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;

namespace FenvoVex.Views;

/// <summary>
/// ApplianceDetailsPage.
/// Implements the <see cref="BaseContentPage" />
/// </summary>
/// <seealso cref="BaseContentPage" />
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ApplianceDetailsPage : BaseContentPage
{
    public ApplianceDetailsPage(ApplianceDetailsPageViewModel vm)
    {
        InitializeComponent();
        // This must come after InitializeComponent, which creates TestSummaryList from the XAML.
        TestSummaryList.ItemTemplate = CreateServiceTestSummaryTemplate();
        BindingContext = vm;
    }
}
