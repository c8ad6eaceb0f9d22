using System.Windows.Input;
using FenvoVex.Common.Util;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using IPopupService = FenvoVex.Services.Interfaces.IPopupService;

namespace FenvoVex.ViewModels;

/// <summary>
/// Holiday settings of a hot-water cylinder: the date the holiday ends. Confirming goes back with
/// "holidayDaysSelected" (a short: whole days from today to that date).
/// </summary>
public class SelectHolidayModeSettingsViewModel : BaseViewModel
{
    /// <summary>The callers keep the number of days in a byte.</summary>
    private const int MaxDays = byte.MaxValue;

    private DateTime _holidayUntil = DateTime.Today.AddDays(7);

    public SelectHolidayModeSettingsViewModel(INavigationService navigationService, IPopupService popupService)
        : base(navigationService, popupService)
    {
        SelectDateCommand = new Command(ExecuteSelectDateCommand);
        ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
        CancelCommand = new Command(async () => await NavigationService.GoBackAsync());
    }

    /// <summary>The last day of the holiday.</summary>
    public DateTime HolidayUntil
    {
        get => _holidayUntil;
        set
        {
            if (SetProperty(ref _holidayUntil, value))
            {
                OnPropertyChanged(nameof(SelectedDateString));
            }
        }
    }

    public string SelectedDateString => HolidayUntil.ToString("ddd d MMM yyyy");

    public ICommand SelectDateCommand { get; }

    public ICommand ConfirmPeriodCommand { get; }

    public ICommand CancelCommand { get; }

    private async void ExecuteSelectDateCommand()
    {
        var dates = Enumerable.Range(1, MaxDays).Select(d => DateTime.Today.AddDays(d)).ToList();
        if (await _popupService.ShowPopupAsync(new DialogDatePicker(dates, HolidayUntil)) is DateTime date)
        {
            HolidayUntil = date.Date;
        }
    }

    private async void ExecuteConfirmPeriodCommand()
    {
        if (!CanNavigate)
        {
            return;
        }

        CanNavigate = false;
        try
        {
            var days = (short)Math.Clamp((HolidayUntil - DateTime.Today).Days, 1, MaxDays);
            Logger.LogEvent($"Holiday selected: {days} days.", this);
            await NavigationService.GoBackAsync(new Dictionary<string, object> { { "holidayDaysSelected", days } });
        }
        catch (Exception ex)
        {
            HandleError(ex);
        }
        finally
        {
            CanNavigate = true;
        }
    }
}
