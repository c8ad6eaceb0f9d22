/*
 * Backs the screen shown after a schedule is updated. Navigation parameters supply a schedule
 * name, which becomes a localized confirmation message, and a hub id, which is used only in the
 * close handler's log lines. The close command goes back to the previous page. The inherited
 * CanNavigate flag acts as a re-entry guard: it is cleared while navigating and restored in
 * finally, so taps during a navigation are ignored.
 */
using System.Windows.Input;
using FenvoVex.Common.Util;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels;

public class EditScheduleSuccessViewModel : BaseViewModel
{
    #region Constructor

    public EditScheduleSuccessViewModel(INavigationService navigationService, IPopupService popupService) : base(navigationService, popupService)
    {
        // Commands
        CloseCommand = new Command(ExecuteCloseCommand);
    }

    #endregion

    #region ICommands

    private ICommand? _Command;
    /// <summary>
    /// Property for the command property.
    /// </summary>
    public ICommand CloseCommand
    {
        get => _Command;
        set
        {
            if (Equals(_Command, value))
                return;
            _Command = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    #endregion

    #region Public properties

    private string? _ScheduleUpdatedDetail;
    public string? ScheduleUpdatedDetail
    {
        get => _ScheduleUpdatedDetail;
        set
        {
            // The ordinal comparison means any exact text change raises a notification, even one
            // that differs only in case.
            if (string.Equals(_ScheduleUpdatedDetail, value, StringComparison.Ordinal))
                return;
            _ScheduleUpdatedDetail = value;
            OnPropertyChanged(nameof(ScheduleUpdatedDetail));
        }
    }

    private string? _HubId;
    /// <summary>
    /// This private property stores the hub id; its setter skips the notification when the value is
    /// unchanged.
    /// </summary>
    private string? _HubId_
    {
        get => _HubId;
        set
        {
            if (string.Equals(_HubId, value, StringComparison.Ordinal))
                return;
            _HubId = value;
            OnPropertyChanged(nameof(_HubId));
        }
    }

    #endregion
    
    #region Public methods

    /// <summary>
    /// If the user has supplied any parameters, we will apply them to the appropriate variables in this class.
    /// </summary>
    /// <param name="parameters"></param>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        // The base class handles the same dictionary first, before this method clears it.
        base.ApplyQueryAttributes(parameters);
        try
        {
            // Each key is optional; when it is absent, the matching value keeps its previous
            // state.
            if (parameters.ContainsKey("scheduleName"))
            {
                // For example, a scheduleName of "Morning" is put into the localized format's
                // placeholder.
                ScheduleUpdatedDetail = string.Format(LanguageResources.TheXScheduleHasBeenUpdatedSuccessfully, parameters.GetValue<string>("scheduleName"));
            }
            if(parameters.ContainsKey("hubId"))
            {
                _HubId_ = parameters.GetValue<string>("hubId");
            }
        }
        catch (Exception ex)
        {
            // A failed lookup is logged and swallowed; any value assigned before the failure stays
            // set.
            Logger.LogException(ex, this);
        }
        finally
        {
            // The dictionary is cleared after every call, whether or not a lookup threw.
            parameters.Clear();
        }
    }

    #endregion
    
    #region Private methods

    /// <summary>
    /// Method for the close button on the Success Page
    /// </summary>
    /// <param name="obj"></param>
    private async void ExecuteCloseCommand(object? obj)
    {
        Logger.LogEvent("User has pressed the close button. Hub Id: " + _HubId, this);
        // Ignores presses while an earlier navigation is still running.
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                Logger.LogEvent("Navigating back from EditScheduleSuccessViewModel. Hub Id: " + _HubId, this);
                // Navigate the user back to the previous page
                await NavigationService!.GoBackAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                // Set a variable to ensure the user can navigate to/from this page
                CanNavigate = true;
            }
        }
    }
    #endregion
}
