/*
 * Shows a confirmation after a schedule has been copied. The appliance count and schedule name
 * arrive as navigation parameters and become one localised message. The close command only
 * navigates back.
 */
using System.Windows.Input;
using FenvoVex.Common.Util;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels;
public class CopyScheduleSuccessViewModel : BaseViewModel
{
    public CopyScheduleSuccessViewModel(INavigationService navigationService, IPopupService popupService) : base(navigationService, popupService)
    {
        CloseCommand = new Command(ExecuteCloseCommand);
    }

    #region Properties 

    public ICommand CloseCommand
    {
        get => _CloseCommand;
        set
        {
            if (Equals(_CloseCommand, value)) return;
            _CloseCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    private ICommand _CloseCommand;

    public string ScheduleCopiedDetail
    {
        get => _ScheduleCopiedDetail;
        set {
            if (string.Equals(_ScheduleCopiedDetail , value , StringComparison.Ordinal)) return;
            _ScheduleCopiedDetail = value;
            OnPropertyChanged(nameof(ScheduleCopiedDetail));
        }
    }
    private string _ScheduleCopiedDetail;
    /// <summary>
    /// Private property holding the appliance count. It chooses singular or plural wording and
    /// appears in the close log.
    /// </summary>
    private int _NoOfAppliances
    {
        get => __NoOfAppliances;
        set {
            if (__NoOfAppliances == value) return;
            __NoOfAppliances = value;
            OnPropertyChanged(nameof(_NoOfAppliances));
        }
    }
    private int __NoOfAppliances;

    #endregion
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            // Read before the schedule name because the message below depends on it. If
            // numberOfAppliances is absent, the count stays 0 and the plural format is used.
            if (parameters.ContainsKey("numberOfAppliances"))
            {
               _NoOfAppliances = parameters.GetValue<int>("numberOfAppliances");
            }

            if (parameters.ContainsKey("scheduleName"))
            {
                // A count of exactly 1 picks the singular resource. Any other count, 0 included,
                // picks the plural format with the count as its second argument.
                ScheduleCopiedDetail = _NoOfAppliances == 1
                    ? string.Format(LanguageResources.TheXSheduleHasBeenCopiedTo1Appliance,
                        parameters.GetValue<string>("scheduleName"))
                    : string.Format(LanguageResources.TheXSheduleHasBeenCopiedToXAppliances,
                        parameters.GetValue<string>("scheduleName"), _NoOfAppliances);
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Cleared even after a failure, so a later call with the same dictionary finds no
            // keys.
            parameters.Clear();
        }
    }
    
    #region Private methods

    private async void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the close button. Number of Appliances: {_NoOfAppliances}", this);
        // CanNavigate is cleared while navigating and restored in finally, so extra taps are
        // ignored until the navigation ends.
        if (CanNavigate)
        {
            
            CanNavigate = false;
            try
            {
                Logger.LogEvent("Navigating back from CopyScheduleSuccessViewModel", this);
                await NavigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    #endregion
}
