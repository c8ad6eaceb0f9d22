/*
 * Page that binds its injected view model and blocks hardware back navigation.
 */
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class AddZoneSuccess : BaseContentPage
{
    public AddZoneSuccess(AddZoneSuccessViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>
    /// Returning true marks the press as handled, so the page stays open.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        //User can not press back button
        return true;
    }
}
