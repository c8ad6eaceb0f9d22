using CommunityToolkit.Maui.Views;

namespace FenvoVex.Views.Dialogs;

public partial class DialogMessageTerms : Popup {
    #region Methods
    /// <summary>
    ///     Ustawienie akcji zamknięcia popup po kliknięciu znajdujących się tam przycisków i etykiet
    /// </summary>
    public DialogMessageTerms() {
        InitializeComponent();

        // The view model comes from the XAML BindingContext, set up by InitializeComponent, so
        // this cast must follow that call.
        var vm = BindingContext as ViewModels.Dialogs.DialogMessageTermsViewModel;
        if (vm != null) {
            // A tapped command closes the popup with its argument as the result.
            vm.ClosePopupAction = async param =>
            {
                await CloseAsync(param);
            };
        }
    }
    #endregion
}
