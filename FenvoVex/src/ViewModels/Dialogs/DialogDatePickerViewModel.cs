using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Util;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels.Dialogs;

/// <summary>
/// Backing viewmodel for DialogDatePicker.cs
/// </summary>
public class DialogDatePickerViewModel : ObservableObject
{
    /// <summary>
    /// OK returns the selected date and Cancel returns null. The nullable result type is what lets
    /// the caller tell the two apart.
    /// </summary>
    public DialogDatePickerViewModel()
    {
        OKCommand = new Command(ExecuteOkCommand);
        CancelCommand = new Command(ExecuteCancelCommand);
    }

    /// <summary>
    /// The method to run when the popup has completed.
    /// </summary>
    public Func<DateTime?, Task> ClosePopupAction;

    /// <summary>
    /// This starts as default(DateTime) until the view or caller sets it, so pressing OK without a
    /// change returns that default value rather than null.
    /// </summary>
    private DateTime selectedDate;
    private ICommand okCommand;
    private ICommand cancelCommand;

    /// <summary>
    /// The currently selected date in the date picker
    /// </summary>
    public DateTime SelectedDate
    {
        get => selectedDate;
        set
        {
            // The equality check compares ticks only, so a value that differs only in Kind raises
            // no change notification.
            if (DateTime.Equals(selectedDate, value))
                return;
            selectedDate = value;
            OnPropertyChanged(nameof(SelectedDate));
        }
    }

    /// <summary>
    /// Command to run when the OK button is tapped.
    /// </summary>
    public ICommand OKCommand
    {
        get => okCommand;
        private set
        {
            if(Equals(okCommand, value))
                return;
            okCommand = value;
            OnPropertyChanged(nameof(OKCommand));
        }
    }

    /// <summary>
    /// Command to run when the Cancel button is tapped.
    /// </summary>
    public ICommand CancelCommand
    {
        get => cancelCommand;
        private set
        {
            if (Equals(cancelCommand, value))
                return;
            cancelCommand = value;
            OnPropertyChanged(nameof(CancelCommand));
        }
    }

    async void ExecuteOkCommand(object obj)
    {
        Logger.LogEvent("User pressed the Ok button.");

        await ClosePopupAction?.Invoke(SelectedDate);
    }

    /// <summary>
    /// A null result means the dialog was cancelled, not that no date was picked.
    /// </summary>
    async void ExecuteCancelCommand(object obj)
    {
        Logger.LogEvent("User pressed the Cancel button.");

        await ClosePopupAction?.Invoke(null);
    }
}
