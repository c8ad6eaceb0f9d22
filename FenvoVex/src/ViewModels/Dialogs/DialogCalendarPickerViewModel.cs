/*
 * Backs a calendar picker dialog whose OK and Cancel commands hand the outcome to
 * ClosePopupAction, which the dialog's owner sets before either command runs. In Range mode OK
 * passes StartDate and EndDate as a two-item list, otherwise a one-item list holding SelectedDate;
 * a missing date, or Cancel, passes null.
 */
namespace FenvoVex.ViewModels.Dialogs;

using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Util;
using Syncfusion.Maui.Calendar;

public partial class DialogCalendarPickerViewModel : ObservableObject
{
    public DialogCalendarPickerViewModel()
    {
        OKCommand = new Command(ExecuteOkCommand);
        CancelCommand = new Command(ExecuteCancelCommand);
    }

    /// <summary>
    /// Receives the result list, or null when nothing complete was chosen; both commands await it.
    /// </summary>
    public Func<List<DateTime?>, Task> ClosePopupAction;

    #region Properties

    [ObservableProperty]
    private DateTime? startDate;

    [ObservableProperty]
    private DateTime? endDate;

    [ObservableProperty]
    private CalendarSelectionMode selectionMode;

    [ObservableProperty]
    private DateTime max;

    [ObservableProperty]
    private DateTime min;

    [ObservableProperty]
    private DateTime? selectedDate;

    private ICommand oKCommand;

    public ICommand OKCommand
    {
        get => oKCommand;
        private set => SetProperty(ref oKCommand, value);
    }

    private ICommand cancelCommand;

    public ICommand CancelCommand
    {
        get => cancelCommand;
        private set => SetProperty(ref cancelCommand, value);
    }

    #endregion

    private async void ExecuteOkCommand(object obj)
    {
        Logger.LogEvent("User pressed the Ok button.", this);

        // Range mode needs both ends, so with only StartDate set the result is null rather than a
        // one-item list.
        if (SelectionMode == CalendarSelectionMode.Range)
        {
            if (!StartDate.HasValue || !EndDate.HasValue)
                await ClosePopupAction?.Invoke(null);
            else
                await ClosePopupAction?.Invoke(new List<DateTime?> { StartDate, EndDate });
        }
        else
        {
            if (!SelectedDate.HasValue)
                await ClosePopupAction?.Invoke(null);
            else
                await ClosePopupAction?.Invoke(new List<DateTime?> { SelectedDate });
        }
    }

    private async void ExecuteCancelCommand(object obj)
    {
        Logger.LogEvent("User pressed the Cancel button.", this);
        // Cancel reports null, the same result as OK with no complete selection, so the receiver
        // cannot tell the two apart.
        await ClosePopupAction?.Invoke(null);
    }
}
