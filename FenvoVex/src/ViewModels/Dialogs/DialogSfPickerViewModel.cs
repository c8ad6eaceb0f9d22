/*
 * Drives a picker popup whose list depends on PickerType, which must be set before OnNavigatedTo
 * runs. Timezones come from the Akavache "Timezones" entry and are refetched from the server when
 * forced or more than 24 hours old; the hygiene frequency types build fixed lists in place. Once
 * items are loaded, a preselection sets SelectedListItem and SelectedListItemIndex: it matches the
 * given frequency by Id, or the given timezone by DisplayName. RefreshItemsAction is then invoked
 * so the view can apply the index after the items exist. OK closes through ClosePopupAction with
 * the selected item and Cancel closes with null.
 */
using Akavache;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;

namespace FenvoVex.ViewModels.Dialogs;

public class DialogSfPickerViewModel : ObservableObject
{
    /// <summary>
    /// Receives the chosen item on OK and null on Cancel, so null tells the receiver that nothing
    /// was picked.
    /// </summary>
    public Func<ListItem, Task> ClosePopupAction;

    /// <summary>
    /// This action is to fire when refreshed the items on the sfPicker
    /// </summary>
    /// <example>
    /// this is because the selected index is executed prior to the Items being added on the Syncfusion picker
    /// </example>
    public Action RefreshItemsAction;

    /// <summary>
    /// Instance of the API service
    /// </summary>
    private readonly IAPIService _apiService;

    /// <summary>
    /// Bounds of the generated "every X days" entries in the heat pump list, both inclusive.
    /// </summary>
    private const int EDEL_HYGIENE_FREQ_2_DAYS = 2;
    private const int EDEL_HYGIENE_FREQ_MAX = 99;

    public DialogSfPickerViewModel()
    {
        _apiService = App.ServiceProvider.GetRequiredService<IAPIService>();
        CancelCommand = new Command(ExecuteCancelCommand);
        OKCommand = new Command(ExecuteOkCommand);
    }

    public ICommand CancelCommand
    {
        get => _CancelCommand;
        set
        {
            if (Equals(_CancelCommand, value))
                return;
            _CancelCommand = value;
            OnPropertyChanged();
        }
    }
    private ICommand _CancelCommand;

    public ICommand OKCommand
    {
        get => _OKCommand;
        set
        {
            if (Equals(_OKCommand, value))
                return;
            _OKCommand = value;
            OnPropertyChanged();
        }
    }
    private ICommand _OKCommand;

    public string Title
    {
        get => _Title;
        set
        {
            if (string.Equals(_Title, value, StringComparison.Ordinal))
                return;
            _Title = value;
            OnPropertyChanged();
        }
    }
    private string _Title;

    public PickerType PickerType
    {
        get => _PickerType;
        set
        {
            if (_PickerType == value)
                return;
            _PickerType = value;
            OnPropertyChanged();
        }
    }
    private PickerType _PickerType;

    public bool IsRefreshing
    {
        get => _IsRefreshing;
        set
        {
            if (_IsRefreshing == value)
                return;
            _IsRefreshing = value;
            OnPropertyChanged();
        }
    }
    private bool _IsRefreshing;

    public ObservableCollection<ListItem> ListItems
    {
        get => _ListItems;
        set
        {
            if (Equals(_ListItems, value))
                return;
            _ListItems = value;
            OnPropertyChanged();
        }
    }
    private ObservableCollection<ListItem> _ListItems;

    public ListItem SelectedListItem
    {
        get => _SelectedListItem;
        set
        {
            if (Equals(_SelectedListItem, value))
                return;
            _SelectedListItem = value;
            OnPropertyChanged();
        }
    }
    private ListItem _SelectedListItem;

    public int SelectedListItemIndex
    {
        get => _SelectedListItemIndex;
        set
        {
            if (_SelectedListItemIndex == value)
                return;
            _SelectedListItemIndex = value;
            OnPropertyChanged();
        }
    }
    private int _SelectedListItemIndex;

    /// <summary>
    /// selectedHygieneFrequency is matched against item Ids, while selectedTimeZone is matched
    /// against DisplayName inside GetTimezones.
    /// </summary>
    public void OnNavigatedTo(string selectedTimeZone = null, string selectedHygieneFrequency = null)
    {
        try
        {
            // For the frequency lists this is cleared in the same call; for timezones it is
            // cleared later, when the cache subscription emits or fails.
            IsRefreshing = true;
            switch (PickerType)
            {
                case PickerType.Timezone:
                    Logger.LogEvent($"Loaded Picker Type: Timezone.");
                    Title = LanguageResources.SelectYourTimezone;
                    // Returns as soon as the cache subscription is set up, so ListItems may still
                    // be unset when the code after the switch runs.
                    GetTimezones(selectedTimeZone);
                    break;
                case PickerType.HygieneFrequency:
                    Logger.LogEvent($"Loaded Picker Type: HygieneFrequency.");
                    Title = LanguageResources.SelectAFrequency;
                    var items = new List<ListItem>
                    {
                        new ListItem() { Id = "0", DisplayName = LanguageResources.OffNotRecommended },
                        new ListItem() { Id = "1", DisplayName = LanguageResources.Daily },
                        new ListItem() { Id = "7", DisplayName = LanguageResources.WeeklyRecommended },
                        new ListItem() { Id = "28", DisplayName = LanguageResources.Monthly }
                    };
                    // The Id strings are what selectedHygieneFrequency must equal for a
                    // preselection to happen.
                    ListItems = new ObservableCollection<ListItem>(items);
                    IsRefreshing = false;

                    // Without a preselection, refresh happens here; with one, it is deferred to
                    // the finally below so it runs after the index is set, and only once.
                    if (selectedHygieneFrequency == null)
                    {
                        RefreshItemsAction?.Invoke();
                    }
                    break;
                case PickerType.HygieneFrequencyHeatPumpHwc:
                    Logger.LogEvent($"Loaded Picker Type: HygieneFrequencyHeatPumpHwc.");
                    Title = LanguageResources.SelectAFrequency;
                    var items2 = new List<ListItem>
                    {
                        new ListItem() { Id = "0", DisplayName = LanguageResources.Off },
                        new ListItem() { Id = "1", DisplayName = LanguageResources.Daily }
                    };
                    // Adds Ids 2 through 99, 98 entries, making 100 in all, so each Id equals its
                    // index: for example, Id "7" sits at index 7.
                    for (int i = EDEL_HYGIENE_FREQ_2_DAYS; i <= EDEL_HYGIENE_FREQ_MAX; i++)
                    {
                        items2.Add(new ListItem() { Id = i.ToString(), DisplayName = string.Format(LanguageResources.EveryXDays, i) });
                    }
                    ListItems = new ObservableCollection<ListItem>(items2);
                    IsRefreshing = false;

                    if (selectedHygieneFrequency == null)
                    {
                        RefreshItemsAction?.Invoke();
                    }
                    break;
            }
            // Runs after the switch for any picker type; if no Id matches, the selection is left
            // unchanged.
            if(selectedHygieneFrequency != null)
            {
                try
                {
                    var item = ListItems.FirstOrDefault(x => x.Id == selectedHygieneFrequency.ToString());
                    if (item != null)
                    {
                        SelectedListItem = item;
                        // The index is looked up from the same collection so it lines up with the
                        // item when the view reapplies it.
                        SelectedListItemIndex = ListItems.IndexOf(item);
                    }
                }
                catch { }
                finally
                {
                    // Runs even if the lookup throws, so the view is still told that the items
                    // were refreshed.
                    RefreshItemsAction?.Invoke();
                }
            }
        }
        catch (Exception e)
        {
            // A failure ends the refreshing state and is logged; the popup stays open with
            // whatever list it had.
            IsRefreshing = false;
            Logger.LogException(e);
        }
    }

    /// <summary>
    /// Serves as the cache's fetch function; when offline it throws NoInternetException instead of
    /// calling the API.
    /// </summary>
    public async Task<List<HubTimezone>> GetTimezonesFromServer()
    {
        Logger.LogEvent($"Calling API to get timezones from server");
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            throw new NoInternetException("No internet");
        return await _apiService.GetTimezones();
    }

    /// <summary>
    /// OnNavigatedTo never passes force, so a refetch depends only on the age of the cached entry.
    /// Only an empty string skips the name lookup; a null name reaches it, and any exception there
    /// is caught so loading still completes.
    /// </summary>
    private void GetTimezones(string selectedTimeZone = "", bool force = false)
    {
        Logger.LogEvent($"Executing {nameof(GetTimezones)}.");
        try
        {
            // GetAndFetchLatest can emit twice, first the cached list and then a freshly fetched
            // one, so the subscription body may rebuild ListItems and redo the selection each
            // time.
            BlobCache.LocalMachine.GetAndFetchLatest(
                    key: "Timezones",
                    fetchFunc: GetTimezonesFromServer,
                    fetchPredicate: offset =>
                    {
                        // The offset is when the entry was cached: an entry saved 25 hours ago
                        // gives an elapsed time above 24 hours, so the server is called; at 3
                        // hours it is not, unless force is set.
                        var elaps = DateTimeOffset.Now - offset;
                        var result = force || elaps > TimeSpan.FromHours(24);
                        return result;
                    })
                .Subscribe(
                    timezones =>
                    {
                        // "Timezones" holds the server's list as the add-hub and rename pages keep it.
                        ListItems = timezones != null ? new ObservableCollection<ListItem>(timezones.Select(item => new ListItem() { Id = item.Id, DisplayName = item.DisplayName, ExtraInfo = item.TimeZone })) : new ObservableCollection<ListItem>();
                        try
                        {
                            if (selectedTimeZone != string.Empty)
                            {
                                var item = ListItems.FirstOrDefault(x => x.DisplayName == selectedTimeZone.ToString());
                                if (item != null)
                                {
                                    SelectedListItem = item;
                                    SelectedListItemIndex = ListItems.IndexOf(item);
                                }
                            }
                        }
                        catch { }
                        // Cleared and followed by a refresh after every emission, so the view
                        // reapplies the index after each rebuild.
                        IsRefreshing = false;
                        RefreshItemsAction?.Invoke();
                    },
                    err =>
                    {
                        // Fetch or cache errors only end the refreshing state and are logged;
                        // ListItems keeps its previous value.
                        IsRefreshing = false;
                        Logger.LogException(err);
                    });
        }
        catch (Exception e)
        {
            // Catches failures that happen while the cache call and subscription are being set up.
            IsRefreshing = false;
            Logger.LogException(e);
        }
    }

    /// <summary>
    /// Passes the current SelectedListItem, which is null if no item was ever selected, the same
    /// value Cancel sends.
    /// </summary>
    private async void ExecuteOkCommand(object obj)
    {
        Logger.LogEvent($"User pressed the Ok button.");
        await (ClosePopupAction?.Invoke(SelectedListItem) ?? Task.CompletedTask);
    }

    private async void ExecuteCancelCommand(object obj)
    {
        Logger.LogEvent($"User pressed the Cancel button.");
        await (ClosePopupAction?.Invoke(null) ?? Task.CompletedTask);
    }
}
