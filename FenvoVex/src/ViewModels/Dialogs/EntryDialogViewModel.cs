using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels.Dialogs
{
    /// <summary>
    /// Text-entry dialog. OkCommand closes it with the typed text, CancelCommand with null.
    /// </summary>
    public class EntryDialogViewModel : ObservableObject
    {
        /// <summary>
        /// Set by the popup; closes it with the given result.
        /// </summary>
        public Func<string, Task> ClosePopupAction;

        private string _title;
        private string _placeholder;
        private string _cancelText;
        private string _okText;
        private string _hint;
        private string _text;

        public EntryDialogViewModel()
        {
            OkCommand = new Command(async () => await Close(Text));
            CancelCommand = new Command(async () => await Close(null));
        }

        public string Title { get => _title; set => SetProperty(ref _title, value); }

        public string Placeholder { get => _placeholder; set => SetProperty(ref _placeholder, value); }

        public string CancelText { get => _cancelText; set => SetProperty(ref _cancelText, value); }

        public string OkText { get => _okText; set => SetProperty(ref _okText, value); }

        public string Hint { get => _hint; set => SetProperty(ref _hint, value); }

        /// <summary>
        /// The text the user types.
        /// </summary>
        public string Text { get => _text; set => SetProperty(ref _text, value); }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        private async Task Close(string result)
        {
            if (ClosePopupAction != null)
            {
                await ClosePopupAction.Invoke(result);
            }
        }
    }
}
