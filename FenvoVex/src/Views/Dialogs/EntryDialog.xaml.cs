using CommunityToolkit.Maui.Views;
using FenvoVex.ViewModels.Dialogs;
using Microsoft.Maui;

namespace FenvoVex.Views.Dialogs;

/// <summary>
/// Asks for one line of text; the popup's result is the text on OK and null on cancel.
/// </summary>
public partial class EntryDialog : Popup
{
    /// <param name="title">Dialog title.</param>
    /// <param name="placeholder">Placeholder of the empty entry.</param>
    /// <param name="cancel">Text of the cancel button.</param>
    /// <param name="ok">Text of the confirm button.</param>
    /// <param name="hint">Label shown above the entry.</param>
    /// <param name="isPassword">Hide the typed characters.</param>
    /// <param name="isTextKeyboard">Use the text keyboard (capitals, spell check) for names.</param>
    /// <param name="isNumeric">Use the numeric keyboard.</param>
    /// <param name="maxLength">Longest text the entry accepts.</param>
    public EntryDialog(string title, string placeholder, string cancel, string ok, string hint,
        bool isPassword = false, bool isTextKeyboard = false, bool isNumeric = false, int maxLength = int.MaxValue)
    {
        InitializeComponent();

        entry.IsPassword = isPassword;
        entry.MaxLength = maxLength;
        entry.Keyboard = isNumeric ? Keyboard.Numeric : isTextKeyboard ? Keyboard.Text : Keyboard.Default;

        if (BindingContext is EntryDialogViewModel vm)
        {
            vm.Title = title;
            vm.Placeholder = placeholder;
            vm.CancelText = cancel;
            vm.OkText = ok;
            vm.Hint = hint;
            vm.ClosePopupAction = async result => await CloseAsync(result);
        }
    }
}
