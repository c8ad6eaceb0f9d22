/*
 * Holds the time chosen in a time picker popup and reports it through ClosePopupAction. OK passes
 * SelectedTime and Cancel passes null, so the nullable TimeSpan tells the receiver which button
 * was pressed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels.Dialogs;

public class DialogTimePickerViewModel : ObservableObject
{
    public DialogTimePickerViewModel()
    {
        CancelCommand = new Command(ExecuteCancelCommand);
        OKCommand = new Command(ExecuteOkCommand);
    }

    /// <summary>
    /// If this is unset, both commands only log and await a completed task.
    /// </summary>
    public Func<TimeSpan?, Task> ClosePopupAction;

    public TimeSpan SelectedTime
    {
        get => _SelectedTime;
        set
        {
            if (TimeSpan.Equals(_SelectedTime, value))
                return;
            _SelectedTime = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Defaults to TimeSpan.Zero, so OK reports midnight if nothing set a time.
    /// </summary>
    private TimeSpan _SelectedTime;

    public ICommand OKCommand
    {
        get => _OKCommand;
        // The setters are private, so the commands stay those created in the constructor.
        private set
        {
            if (Equals(_OKCommand, value))
                return;
            _OKCommand = value;
            OnPropertyChanged();
        }
    }
    private ICommand _OKCommand;

    public ICommand CancelCommand
    {
        get => _CancelCommand;
        private set
        {
            if (Equals(_CancelCommand, value))
                return;
            _CancelCommand = value;
            OnPropertyChanged();
        }
    }
    private ICommand _CancelCommand;

    private async void ExecuteOkCommand(object obj)
    {
        Logger.LogEvent($"User pressed the Ok button.");
        await (ClosePopupAction?.Invoke(SelectedTime) ?? Task.CompletedTask);
    }

    private async void ExecuteCancelCommand(object obj)
    {
        Logger.LogEvent($"User pressed the Cancel button.");
        await (ClosePopupAction?.Invoke(null) ?? Task.CompletedTask);
    }
}
