/*
 * Runs a two-step service test for one hub, whose Hub arrives through ApplyQueryAttributes and is
 * read by PerformTest for its HubId. The next command with "Step1" moves the screen to step 2 and
 * starts PerformTest. That method loads the hub's zones and appliances, builds one row per
 * appliance, fetches a service test summary, then marks each row from that summary while advancing
 * Progress and ProgressLabel. The visibility flags and progress properties hold all screen state
 * and are reset at the start of each run. Each command handler takes the base class's CanNavigate
 * flag for its whole run, so taps that arrive while one is still awaiting are dropped.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Acr.UserDialogs;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.Controls;
using FenvoVex.Model.Common;
using FenvoVex.Views.Dialogs;

namespace FenvoVex.ViewModels;

public class ServiceTestHubViewModel : BaseViewModel
{
    /// <summary>
    /// Source of both calls PerformTest makes: first the hub's zones with their appliances, then
    /// the service test summary for the hub and those appliances.
    /// </summary>
    private readonly IAPIService _apiService;
    private readonly DialogMessages _dialogMessages;

    public ServiceTestHubViewModel(INavigationService navigationService,
        IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _apiService = apiService;
        _dialogMessages = dialogMessages;

        CloseCommand = new Command(ExecuteCloseCommand);
        NextCommand = new Command(ExecuteNextCommand);
        ApplianceSelectedCommand = new Command(ExecuteApplianceSelectedCommand);
    }

    public ICommand ApplianceSelectedCommand
    {
        get;
        set => SetProperty(ref field, value);
    }

    public ICommand CloseCommand
    {
        get;
        set => SetProperty(ref field, value);
    }

    public ICommand NextCommand
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Starts true so the screen opens on step 1; ExecuteCloseCommand uses it to choose between a
    /// cancel confirmation and going straight back.
    /// </summary>
    public bool IsStep1Visible
    {
        get;
        set => SetProperty(ref field, value);
    } = true;

    public bool IsStep2Visible
    {
        get;
        set => SetProperty(ref field, value);
    } = false;

    /// <summary>
    /// Hidden while a test runs; PerformTest's finally block turns it back on whether the run
    /// succeeded or not.
    /// </summary>
    public bool CloseVisible
    {
        get;
        set => SetProperty(ref field, value);
    } = true;

    /// <summary>
    /// Cleared at the start of every PerformTest run and set only in its finally block, so it is
    /// true once a run has ended by any path.
    /// </summary>
    public bool TestComplete
    {
        get;
        set => SetProperty(ref field, value);
    } = false;

    public bool ShowHubStatus
    {
        get;
        set => SetProperty(ref field, value);
    } = false;

    public bool ShowApplianceList
    {
        get;
        set => SetProperty(ref field, value);
    } = false;

    /// <summary>
    /// Moves through 10, 20 and 30 during setup, then by equal whole-number steps per row, and ends
    /// at 100.
    /// </summary>
    public double Progress
    {
        get;
        set => SetProperty(ref field, value);
    }

    public string ProgressLabel
    {
        get;
        set => SetProperty(ref field, value);
    }

    public Hub SelectedHub
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Set from the row count in PerformTest rather than measured from the list.
    /// </summary>
    public int ListHeight
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Replaced with a new empty collection on every run; holds appliance rows ordered by
    /// ApplianceId, with the hub row inserted at index 0 once the summary call returns or fails.
    /// </summary>
    public ObservableCollection<ServiceTestStep> TestSteps
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Entries are matched to TestSteps rows by Id; ExecuteApplianceSelectedCommand also reads it
    /// to pick the entry for a tapped row.
    /// </summary>
    public List<ServiceTestResult> ServiceTestResults
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Stores what Clone returns for the "SelectedHub" entry, if present; the dictionary is cleared
    /// in every case, including when the lookup throws.
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            if (parameters.ContainsKey("SelectedHub"))
            {
                SelectedHub = parameters.GetValue<Hub>("SelectedHub").Clone();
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

    private async void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the close button. Hub Id: {SelectedHub?.HubId}", this);

        // CanNavigate is released in finally, so a failed dialog or navigation still leaves the
        // commands usable.
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // On step 1 no test has started, so the user is asked to confirm cancelling; once
                // step 2 is showing, the page goes back without asking.
                if (IsStep1Visible)
                {
                    await ShowSimpleCancelConfirmationDialogMessage("Navigating back from ServiceTestHubViewModel");
                }
                else
                {
                    Logger.LogEvent("Navigating back from ServiceTestHubViewModel", this);
                    await NavigationService.GoBackAsync();
                }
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

    private async void ExecuteApplianceSelectedCommand(object obj)
    {
        Logger.LogEvent($"User has selected an appliance. Hub Id: {SelectedHub?.HubId}", this);

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The loading overlay stays up through the short delay and the navigation, and is
                // removed when the using block disposes it.
                using (_dialogs.Loading(LanguageResources.Loading, null, null, true, MaskType.Black))
                {
                    await Task.Delay(500);
                    var selectedStep = obj as ServiceTestStep;
                    // The entry passed on may be null when the summary has no result for this
                    // row's Id.
                    var telem = ServiceTestResults.FirstOrDefault(x => x.Id == selectedStep.Id);
                    var param = new Dictionary<string, object> { { "serviceTestResult", telem } };
                    await NavigationService.NavigateAsync("ServiceTestDetail", param, true);
                }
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

    private async void ExecuteNextCommand(object obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                string commandParam = obj.ToString();
                Logger.LogEvent($"User has pressed the next button. Hub Id: {SelectedHub?.HubId} Current Step: {obj}", this);
                // Only "Step1" and "Step2" do anything; any other parameter falls through and just
                // releases CanNavigate.
                switch (commandParam)
                {
                    case "Step1":
                        IsStep1Visible = false;
                        IsStep2Visible = true;
                        CloseVisible = false;
                        await PerformTest();
                        break;
                    // A rerun from step 2 first drops Progress to 0 and pauses a second before
                    // PerformTest starts again at 10.
                    case "Step2":
                        Progress = 0;
                        await Task.Delay(1000);
                        await PerformTest();
                        break;
                    default:
                        break;
                }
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

    private async Task PerformTest()
    {
        Logger.LogEvent($"Executing PerformTest. Hub Id: {SelectedHub?.HubId}", this);

        TestComplete = false;
        CloseVisible = false;
        ShowHubStatus = false;
        ShowApplianceList = false;
        // Rows from a previous run are discarded before any API call, so a failed run never shows
        // stale results.
        TestSteps = new ObservableCollection<ServiceTestStep>();
        ListHeight = 0;

        Progress = 10;
        ProgressLabel = LanguageResources.Initializing;
        await Task.Delay(300);
        try
        {
            Progress = 20;
            ProgressLabel = LanguageResources.TestingHubConnectionToCloud;
            await Task.Delay(300);

            List<Zone> zonesAndAppliances = null;
            try
            {
                Logger.LogEvent($"Calling API to get zones for hub. Hub Id: {SelectedHub?.HubId}", this);
                // If SelectedHub is null or the call throws, control goes to the catch below and
                // no rows are built.
                zonesAndAppliances = await _apiService.GetZonesForHub(SelectedHub.HubId);
                Logger.LogEvent($"Successfully received zones for hub. Hub Id: {SelectedHub?.HubId}", this);
            }
            catch (Exception)
            {
                DialogConfig errorDialog = new(LanguageResources.CouldNotPerformTest, LanguageResources.CouldNotPerformTestCouldNotLoadAppliances);
                errorDialog.Image = "gr_pop_hub_error";

                List<ButtonConfig> errorButtons = new();
                errorButtons.Add(new ButtonConfig
                {
                    Text = LanguageResources.OKUppercase,
                    ButtonStyle = EButtonStyleType.Primary,
                    ButtonAction = () =>
                    {
                        // Run when the user presses OK: step 2 stays visible and the close button
                        // returns so the user can leave or retry.
                        CanNavigate = false;
                        try
                        {
                            IsStep1Visible = false;
                            IsStep2Visible = true;
                            CloseVisible = true;
                        }
                        finally
                        {
                            CanNavigate = true;
                        }
                        return Task.CompletedTask;
                    }
                });

                errorDialog.Buttons = errorButtons;
                await _popupService.ShowPopupAsync(new MessageDialog(errorDialog));
                // The outer finally still runs after this return, so Progress ends at 100,
                // TestComplete becomes true and close is shown.
                return;
            }
            // Flattens every zone's appliances into one list ordered by ApplianceId; this order
            // fixes the row order.
            var appliances = zonesAndAppliances.SelectMany(z => z.Appliances).OrderBy(x => x.ApplianceId).ToList();

            var listItems = new List<ServiceTestStep>();
            foreach (var item in appliances)
            {
                // Type "WaterHeater" or "ASHW Cylinder" gets ic_cylinder, "Quantum" or "Storage
                // Heater" gets ic_storage, and any other type gets ic_panel.
                string iconType = item.ApplianceType == "Quantum" || item.ApplianceType == "Storage Heater" ? "ic_storage" : "ic_panel";
                listItems.Add(new ServiceTestStep
                              {
                                  Id = item.ApplianceId,
                                  Title = item.ApplianceId,
                                  Subtitle = item.ApplianceModel,
                                  Icon = item.ApplianceType == "WaterHeater" || item.ApplianceType == "ASHW Cylinder" ? "ic_cylinder" : iconType,
                                  Result = 0,
                                  IsHub = false
                              });
            }

            TestSteps = new ObservableCollection<ServiceTestStep>(listItems);
            // Counted before the hub row is inserted, so the +1 leaves room for it; with 3
            // appliances, (3 + 1) * 68 + 10 = 282.
            ListHeight = (TestSteps.Count + 1) * 68 + 10;
            await Task.Delay(300);

            Logger.LogEvent($"Hub has {appliances.Count} appliances.  Calling API to get telem", this);
            // Cleared first so a failed summary call leaves no results from an earlier run for row
            // taps to find.
            ServiceTestResults = null;
            try
            {
                Logger.LogEvent($"Calling API to get service test summary for hub. Hub Id: {SelectedHub?.HubId}", this);
                ServiceTestResults = await _apiService.GetServiceTestSummary(SelectedHub.HubId, appliances.Select(x => x.ApplianceId).ToList());
                Logger.LogEvent($"Successfully received service test summary for hub. Hub Id: {SelectedHub?.HubId}", this);
                // The hub row's Result is 2 when the summary has no entry for the hub's Id or that
                // entry has Error set, and 1 otherwise.
                var telem = ServiceTestResults?.FirstOrDefault(x => x.Id == SelectedHub.HubId);
                var hubListItem = new ServiceTestStep
                                  {
                                      Icon = telem == null || telem.Error ? "ic_hub_offline" : "ic_hub_online",
                                      Id = SelectedHub.HubId,
                                      Title = SelectedHub.HubId,
                                      Subtitle = $"{LanguageResources.NumberOfAppliances} {appliances.Count}",
                                      IsHub = true,
                                      Result = telem == null || telem.Error ? 2 : 1
                                  };

                TestSteps.Insert(0, hubListItem);

                ShowHubStatus = true;

                Progress = 30;
                ProgressLabel = LanguageResources.LoadingAppliances;

                await Task.Delay(1300);
                ShowApplianceList = true;
            }
            catch (Exception ex)
            {
                // On summary failure every appliance row gets Result 2 and an offline hub row is
                // added, so the list still shows with all rows failed.
                Logger.LogEvent($"Hub test failed. Hub Id: {SelectedHub?.HubId} Exception: {ex.Message}", this);
                Logger.LogException(ex, this);
                foreach (var item in TestSteps)
                {
                    item.Result = 2;
                }

                var hubListItem = new ServiceTestStep
                                  {
                                      Icon = "ic_hub_offline",
                                      Id = SelectedHub.HubId,
                                      Title = SelectedHub.HubId,
                                      Subtitle = $"{LanguageResources.NumberOfAppliances} {appliances.Count}",
                                      IsHub = true,
                                      Result = 2
                                  };

                TestSteps.Insert(0, hubListItem);

                ShowHubStatus = true;

                await Task.Delay(1300);
                ShowApplianceList = true;
                // Skips the per-row pass below; the finally block still completes the run.
                return;
            }


            if (TestSteps.Count > 0)
            {
                // Splits the remaining progress over the rows plus one, truncated. With Progress
                // 30 and 4 rows (3 appliances plus hub), the step is 70 / 5 = 14 and Progress
                // reaches 86 before finally sets it to 100.
                var step = Math.Truncate((100.0 - Progress) / (TestSteps.Count + 1));
                foreach (var item in TestSteps)
                {
                    Progress += step;
                    ProgressLabel = string.Format(LanguageResources.TestingAppliance, item.Title);
                    await Task.Delay(1300);
                    var telem = ServiceTestResults?.FirstOrDefault(x => x.Id == item.Id);
                    // The hub row is included here, so its Result is set again from the same
                    // lookup; rows with no matching entry or an errored one get 2, the rest 1.
                    item.Result = telem == null || telem.Error ? 2 : 1;
                }
            }
        }
        catch (Exception ex)
        {
            // Reached by failures outside the two guarded API calls, such as a null Appliances
            // list when flattening zones; it shows a generic error with the same OK behaviour.
            Logger.LogException(ex, this);
            DialogConfig errorDialog = new(LanguageResources.CouldNotPerformTest, LanguageResources.ServiceErrorSomethingWentWrongRunningTests);
            errorDialog.Image = "gr_pop_hub_error";
            List<ButtonConfig> errorButtons = new();
            errorButtons.Add(new ButtonConfig
            {
                Text = LanguageResources.OKUppercase,
                ButtonStyle = EButtonStyleType.Primary,
                ButtonAction = () =>
                {
                    CanNavigate = false;
                    try
                    {
                        IsStep1Visible = false;
                        IsStep2Visible = true;
                        CloseVisible = true;
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                    return Task.CompletedTask;
                }
            });

            errorDialog.Buttons = errorButtons;
            await _popupService.ShowPopupAsync(new MessageDialog(errorDialog));
        }
        finally
        {
            // Runs on every exit, including the early returns, so the screen always ends in the
            // completed state with close available.
            Progress = 100;
            ProgressLabel = string.Format(LanguageResources.TestComplete);
            TestComplete = true;
            CloseVisible = true;
        }
    }
}
