using System.Windows.Input;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using IPopupService = FenvoVex.Services.Interfaces.IPopupService;

namespace FenvoVex.ViewModels;

/// <summary>
/// Away settings: a temperature from the carousel and the date and time away mode ends. Confirming
/// goes back with "selectAwayModeSettingsResult" (a <see cref="SelectAwayModeSettingsResult"/>).
/// </summary>
public class SelectAwayModeSettingsViewModel : TemperatureCarouselViewModel
{
    /// <summary>How many days ahead the date picker offers.</summary>
    private const int DaysOffered = 365;

    private DateTime _awayUntil;

    public SelectAwayModeSettingsViewModel(INavigationService navigationService, IPopupService popupService)
        : base(navigationService, popupService)
    {
        var now = DateTime.Now;
        AwayUntil = now.Date.AddDays(1).AddHours(now.Hour + 1);
        SelectDateCommand = new Command(ExecuteSelectDateCommand);
        SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
        ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
    }

    /// <summary>When away mode ends (local time).</summary>
    public DateTime AwayUntil
    {
        get => _awayUntil;
        set
        {
            if (SetProperty(ref _awayUntil, value))
            {
                OnPropertyChanged(nameof(SelectedDateString));
                OnPropertyChanged(nameof(SelectedTimeString));
            }
        }
    }

    public string SelectedDateString => AwayUntil.ToString("ddd d MMM yyyy");

    public string SelectedTimeString => AwayUntil.ToString(Localize.IsTwentyFourHourFormat() ? "HH:mm" : "h:mm tt");

    public ICommand SelectDateCommand { get; }

    public ICommand SelectTimeCommand { get; }

    public ICommand ConfirmPeriodCommand { get; }

    /// <summary>Also reads selectedDate: the end of an away period already set.</summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        try
        {
            base.ApplyQueryAttributes(parameters);
            if (parameters.ContainsKey("selectedDate"))
            {
                AwayUntil = parameters.GetValue<DateTime>("selectedDate");
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            parameters.Clear();
        }
    }

    private async void ExecuteSelectDateCommand()
    {
        var dates = Enumerable.Range(0, DaysOffered + 1).Select(d => DateTime.Today.AddDays(d)).ToList();
        var selected = AwayUntil.Date < DateTime.Today ? DateTime.Today : AwayUntil.Date;
        if (await _popupService.ShowPopupAsync(new DialogDatePicker(dates, selected)) is DateTime date)
        {
            AwayUntil = date.Date + AwayUntil.TimeOfDay;
        }
    }

    private async void ExecuteSelectTimeCommand()
    {
        if (await _popupService.ShowPopupAsync(new DialogTimePicker(Localize.IsTwentyFourHourFormat(), true, AwayUntil.TimeOfDay)) is TimeSpan time)
        {
            AwayUntil = AwayUntil.Date + time;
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
            if (AwayUntil <= DateTime.Now)
            {
                await ShowSimpleDialogMessage(new DialogConfig(LanguageResources.InvalidAwayDate, LanguageResources.InvalidAwayDateDetail));
                return;
            }

            var result = new SelectAwayModeSettingsResult { Temperature = SelectedTemperature, AwayUntil = AwayUntil };
            Logger.LogEvent($"Away selected: {result.Temperature}° until {result.AwayUntil:O}.", this);
            await NavigationService.GoBackAsync(new Dictionary<string, object> { { "selectAwayModeSettingsResult", result } });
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
