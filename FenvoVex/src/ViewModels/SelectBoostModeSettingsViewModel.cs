using System.Windows.Input;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;
using IPopupService = FenvoVex.Services.Interfaces.IPopupService;

namespace FenvoVex.ViewModels;

/// <summary>
/// Boost settings: a temperature from the carousel and one of five durations. Confirming goes back
/// with "selectBoostModeSettingsResult" (a <see cref="SelectBoostModeSettingsResult"/>).
/// </summary>
public class SelectBoostModeSettingsViewModel : TemperatureCarouselViewModel
{
    /// <summary>Boost durations in minutes, in the order the page shows them.</summary>
    private static readonly short[] DurationMinutes = { 30, 60, 120, 180, 240 };

    private string _selectedDuration = "1";

    public SelectBoostModeSettingsViewModel(INavigationService navigationService, IPopupService popupService)
        : base(navigationService, popupService)
    {
        DurationSelectedCommand = new Command(index => SelectedDuration = Convert.ToString(index));
        ConfirmBoostCommand = new Command(ExecuteConfirmBoostCommand);
    }

    /// <summary>Position ("0".."4") of the selected duration.</summary>
    public string SelectedDuration
    {
        get => _selectedDuration;
        set => SetProperty(ref _selectedDuration, value);
    }

    public ICommand DurationSelectedCommand { get; }

    public ICommand ConfirmBoostCommand { get; }

    private async void ExecuteConfirmBoostCommand()
    {
        if (!CanNavigate)
        {
            return;
        }

        CanNavigate = false;
        try
        {
            var result = new SelectBoostModeSettingsResult
            {
                Temperature = SelectedTemperature,
                Duration = DurationMinutes[Math.Clamp(int.Parse(SelectedDuration), 0, DurationMinutes.Length - 1)]
            };
            Logger.LogEvent($"Boost selected: {result.Temperature}° for {result.Duration} minutes.", this);
            await NavigationService.GoBackAsync(new Dictionary<string, object> { { "selectBoostModeSettingsResult", result } });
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
