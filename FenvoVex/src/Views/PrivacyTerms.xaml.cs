/*
 * Binds an injected view model to the page and sends hardware back presses to that view model's
 * navigate-back command.
 */
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class PrivacyTerms : BaseContentPage
{
    public PrivacyTerms(PrivacyTermsViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override bool OnBackButtonPressed()
    {
        if (BindingContext is PrivacyTermsViewModel vm)
            vm.NavigateBackToSettingsCommand.Execute(null);
        // Returning true marks the press handled, so default back navigation never runs, even when
        // the binding context is another type.
        return true;
    }
}
