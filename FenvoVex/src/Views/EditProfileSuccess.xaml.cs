/*
 * Page that binds an injected view model and blocks back navigation.
 */
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class EditProfileSuccess : BaseContentPage
{
    public EditProfileSuccess(EditProfileSuccessViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the back press handled, so the page stays open.
        return true;
    }
}
