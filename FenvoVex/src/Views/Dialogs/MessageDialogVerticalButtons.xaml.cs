/*
 * Popup that passes the given dialog configuration to the view model its XAML creates, and lets
 * that view model close the popup.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.ViewModels.Dialogs;
using FenvoVex.Model.Common;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views.Dialogs;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MessageDialogVerticalButtons : Popup
{
    public MessageDialogVerticalButtons(DialogConfig config)
    {
        InitializeComponent();

        // The binding context exists only after InitializeComponent; if it is another type, the
        // config is never applied.
        if (BindingContext is MessageDialogViewModel viewModel)
        {
            viewModel.DialogConfig = config;
            viewModel.ClosePopupAction = async () =>
            {
                // Closes with a null result, so anyone awaiting the popup gets null.
                await CloseAsync(null, default);
            };
        }
    }
}
