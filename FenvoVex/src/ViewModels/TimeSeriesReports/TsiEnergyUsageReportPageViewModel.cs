/*
 * Drives the page that shows one hub's energy usage report. Navigation parameters choose the hub
 * and an optional zone or appliance, and may pass in a cached report. With a cached report, the
 * page builds zone, appliance and hub items from it and then refreshes in the background when the
 * connection allows. Without one, ExecuteFirstLoad downloads zones and a 28-day aggregated report
 * into the cache and reads the report back. Setting SelectedReportItem, or changing SelectedRange
 * through the range dialog, rebuilds the charts through TsiChartDataHelper.GetCharts, picking
 * hourly, daily or 28-day buckets from the range. A flag and a version counter let the setter's
 * background chart load win over the chart builds in the load methods.
 */
using Akavache;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Model.TimeSeriesReports;
using FenvoVex.Model.TimeSeriesReports.Charts;
using FenvoVex.Resx;
using FenvoVex.Services;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Inputs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FenvoVex.ViewModels.TimeSeriesReports;

public partial class TsiEnergyUsageReportPageViewModel : BaseViewModel
{
	private readonly IAPIService _apiService;
	private readonly IFeatureTogglesService _featureTogglesService;
	/// <summary>
	/// Taken from the "hubId" parameter; used as the request HubId, the cache key suffix and in
	/// every log line.
	/// </summary>
	private string _hubId;
	private EnergyUsageReportRange _selectedRange;
	private BaseTsiUsageReportItem _selectedReportItem;
	/// <summary>
	/// The report currently shown, or null until a load succeeds; every rebuild of items and charts
	/// reads from it.
	/// </summary>
	private TsiEnergyUsageReport tsiEnergyUsageReport;

	public bool FirstStart = true;

	/// <summary>
	/// Every command is wired here. SelectedRange starts at Last24Hours, so RangeString and the two
	/// total titles have a valid key before any data loads.
	/// </summary>
	public TsiEnergyUsageReportPageViewModel(INavigationService navigationService, IAPIService aPIService, IFeatureTogglesService featureTogglesService, IPopupService popupService)
	: base(navigationService, popupService)
	{
		_featureTogglesService = featureTogglesService;
		_apiService = aPIService;
		OpenSelectRangeCommand = new Command(ExecuteOpenSelectRangeCommand);
		// The expander passes the zone item; ExecuteZoneSelected acts only when that item reports
		// IsSelected, so collapsing a zone falls through to the hub fallback.
		ExpandedExpanderCommand = new Command<BaseTsiUsageReportItem>((item) => { ExecuteZoneSelected(item); });
		ApplianceSelectedCommand = new Command<BaseTsiUsageReportItem>((item) => { ExecuteApplianceSelected(item); });
		HelpCommand = new Command(ExecuteHelpCommand);
		CloseCommand = new Command(async () => { await NavigationService.GoBackAsync(); });
		// Passing true marks this as a user refresh, so the spinner shows and the new data is
		// loaded at once instead of only raising NewDataAvailable.
		RefreshCommand = new Command(async () => await ExecuteRefreshCommand(true));
		LoadNewDataCommand = new Command(DoLoadNewData);

		RounderCornerViewColor = Color.FromArgb("#FFC81C5D");
		BackgroundColor = Color.FromArgb("#FFC81C5D");
		RounderCornerViewRadius = 0;
		TitleColor = Colors.White;
		BarPadding = new Thickness(10, 0, 0, 0);

		SelectedRange = EnergyUsageReportRange.Last24Hours;
	}

	private ICommand _openSelectRangeCommand;
	public ICommand OpenSelectRangeCommand
	{
		get => _openSelectRangeCommand;
		private set
		{
			if (Equals(_openSelectRangeCommand, value))
				return;

			_openSelectRangeCommand = value;
			OnPropertyChanged();
		}
	}

	public ICommand ExpandedExpanderCommand { get; }

	public ICommand ApplianceSelectedCommand { get; }

	public ICommand OpenChartDetailPageCommand { get; }

	private ICommand _helpCommand;
	public ICommand HelpCommand
	{
		get => _helpCommand;
		set
		{
			if (Equals(_helpCommand, value))
				return;

			_helpCommand = value;
			OnPropertyChanged();
		}
	}

	public ICommand CloseCommand { get; }

	public ICommand RefreshCommand { get; }

	private Color _backgroundColor;
	public Color BackgroundColor
	{
		get => _backgroundColor;
		set
		{
			if (Equals(_backgroundColor, value))
				return;

			_backgroundColor = value;
			OnPropertyChanged();
		}
	}

	public ICommand LoadNewDataCommand { get; }

	/// <summary>
	/// RangeString indexes this table directly, so any range without an entry here would throw
	/// KeyNotFoundException when the label binds.
	/// </summary>
	readonly IReadOnlyDictionary<EnergyUsageReportRange, string> timeRangeStrings =
	new ReadOnlyDictionary<EnergyUsageReportRange, string>
	(new Dictionary<EnergyUsageReportRange, string>
	{
		{ EnergyUsageReportRange.Last24Hours, LanguageResources.Last24Hours },
		{ EnergyUsageReportRange.Last7Days, LanguageResources.Last7Days },
		{ EnergyUsageReportRange.Last28Days, LanguageResources.Last28Days },
		{ EnergyUsageReportRange.LastYear, LanguageResources.LastYear },
		{ EnergyUsageReportRange.CustomRange, LanguageResources.CustomRange }
	});

	/// <summary>
	/// Holds the labels for the current-period and previous-period totals for each range;
	/// CurrentTotalTitle and PreviousTotalTitle read it keyed on SelectedRange.
	/// </summary>
	readonly IReadOnlyDictionary<EnergyUsageReportRange, Dictionary<PeriodType, string>> timeRangeTitles =
	new ReadOnlyDictionary<EnergyUsageReportRange, Dictionary<PeriodType, string>>
	(new Dictionary<EnergyUsageReportRange, Dictionary<PeriodType, string>>
	{
		{ EnergyUsageReportRange.Last24Hours, new Dictionary<PeriodType, string>()
		{
			{ PeriodType.Current, LanguageResources.Last24Hours },
			{ PeriodType.Previous, LanguageResources.PriorLast24Hours }
		} },
		{ EnergyUsageReportRange.Last7Days, new Dictionary<PeriodType, string>()
		{
			{ PeriodType.Current, LanguageResources.Last7Days },
			{ PeriodType.Previous, LanguageResources.PriorLast7Days }
		} },
		{ EnergyUsageReportRange.Last28Days, new Dictionary<PeriodType, string>()
		{
			{ PeriodType.Current, LanguageResources.Last28Days },
			{ PeriodType.Previous, LanguageResources.PriorLast28Days }
		} },
		{ EnergyUsageReportRange.LastYear, new Dictionary<PeriodType, string>()
		{
			{ PeriodType.Current, LanguageResources.LastYear },
			{ PeriodType.Previous, LanguageResources.PriorLastYear }
		} },
		{ EnergyUsageReportRange.CustomRange, new Dictionary<PeriodType, string>()
		{
			{ PeriodType.Current, LanguageResources.CurrentRange },
			{ PeriodType.Previous, LanguageResources.PreviousRange }
		} }
	});

	/// <summary>
	/// Converts the display's pixel width to device-independent units and truncates to int, at y 0;
	/// e.g. 1080 px at density 2.75 gives 392.7, so the point is (392, 0).
	/// </summary>
	public Point QuadraticBezierEndPoint
	{
		get
		{
			var Density = DeviceDisplay.MainDisplayInfo.Density;
			var MobileWidth = DeviceDisplay.MainDisplayInfo.Width;
			var quadraticBezierEndPoint = new Point((int)(MobileWidth / Density), 0);

			return quadraticBezierEndPoint;
		}
	}

	private bool _newDataAvailable;

	public bool NewDataAvailable
	{
		get => _newDataAvailable;
		set
		{
			if (_newDataAvailable == value)
				return;
			_newDataAvailable = value;
			OnPropertyChanged();
		}
	}

	private Thickness _barPadding;
	public Thickness BarPadding
	{
		get => _barPadding;
		set
		{
			if (_barPadding == value)
				return;
			_barPadding = value;
			OnPropertyChanged();
		}
	}

	private bool _isRefreshing;
	public bool IsRefreshing
	{
		get => _isRefreshing;
		set
		{
			if (_isRefreshing == value)
				return;
			_isRefreshing = value;
			OnPropertyChanged();
		}
	}

	private string _reportTitle;
	public string ReportTitle
	{
		get => _reportTitle;
		set
		{
			if (string.Equals(_reportTitle, value, StringComparison.Ordinal))
				return;
			_reportTitle = value;
			OnPropertyChanged();
		}
	}

	private bool _finishedLoading;
	public bool FinishedLoading
	{
		get => _finishedLoading;
		set
		{
			if (_finishedLoading == value)
				return;
			_finishedLoading = value;
			OnPropertyChanged();
		}
	}

	private bool _hasData = true;
	public bool HasData
	{
		get => _hasData;
		set
		{
			if (_hasData == value)
				return;
			_hasData = value;
			OnPropertyChanged();
		}
	}

	private string _hubName;
	public string HubName
	{
		get => _hubName;
		set
		{
			if (string.Equals(_hubName, value, StringComparison.Ordinal))
				return;
			_hubName = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Half the device-independent width, at y 100; e.g. 1080 px at density 2.75 gives 1080 / 2.75
	/// / 2 = 196.36, so (196, 100).
	/// </summary>
	public Point QuadraticBezierMidPoint
	{
		get
		{
			var Density = DeviceDisplay.MainDisplayInfo.Density;
			var MobileWidth = DeviceDisplay.MainDisplayInfo.Width;
			var quadraticBezierMidPoint = new Point((int)(MobileWidth / Density / 2), 100);

			return quadraticBezierMidPoint;
		}
	}

	/// <summary>
	/// The range label and both total titles are computed from this value, so the setter raises
	/// change events for them too. It does not reload anything; callers follow it with UpdateCharts
	/// or the custom-range rebuild.
	/// </summary>
	public EnergyUsageReportRange SelectedRange
	{
		get
		{
			return _selectedRange;
		}
		set
		{
			if (_selectedRange == value)
				return;
			SetProperty(ref _selectedRange, value);
			OnPropertyChanged(nameof(RangeString));
			OnPropertyChanged(nameof(CurrentTotalTitle));
			OnPropertyChanged(nameof(PreviousTotalTitle));
		}
	}

	public string RangeString
	{
		get
		{
			return timeRangeStrings[SelectedRange];
		}
	}

	/// <summary>
	/// True while the SelectedReportItem setter's preset-range chart load is running. GetReportData
	/// and ExecuteFirstLoad skip their own chart build and no-data check while it is set, so they
	/// do not overwrite the setter's result.
	/// </summary>
	bool _gettingReportsFromSelectedReportItem = false;

	/// <summary>
	/// Each preset-range load in the setter takes the next number. A load that finishes after a
	/// newer one has started drops its charts and leaves the flag alone.
	/// </summary>
	int _selectedReportItemLoadVersion = 0;

	private ObservableCollection<TsiChartConfig> _charts = new ObservableCollection<TsiChartConfig>();
	public ObservableCollection<TsiChartConfig> Charts
	{
		get => _charts;
		set
		{
			if (Equals(_charts, value))
				return;

			_charts = value;
			OnPropertyChanged();
		}
	}

	public string CurrentTotalTitle
	{
		get
		{
			return timeRangeTitles[SelectedRange][PeriodType.Current];
		}
	}

	public string PreviousTotalTitle
	{
		get
		{
			return timeRangeTitles[SelectedRange][PeriodType.Previous];
		}
	}

	private TsiHubUsageReportItem _tsiHubUsage;
	public TsiHubUsageReportItem HubReport
	{
		get => _tsiHubUsage;
		set
		{
			if (Equals(_tsiHubUsage, value))
				return;

			_tsiHubUsage = value;
			OnPropertyChanged();
		}
	}

	private double _rounderCornerViewRadius;
	public double RounderCornerViewRadius
	{
		get => _rounderCornerViewRadius;
		set
		{
			if (_rounderCornerViewRadius == value)
				return;
			_rounderCornerViewRadius = value;
			OnPropertyChanged();
		}
	}

	private Color _rounderCornerViewColor;
	public Color RounderCornerViewColor
	{
		get => _rounderCornerViewColor;
		set
		{
			if (Equals(_rounderCornerViewColor, value))
				return;
			_rounderCornerViewColor = value;
			OnPropertyChanged();
		}
	}

	private Color _titleColor;
	public Color TitleColor
	{
		get => _titleColor;
		set
		{
			if (Equals(_titleColor, value))
				return;

			_titleColor = value;
			OnPropertyChanged();
		}
	}

	private string _dateInterval;
	public string DateInterval
	{
		get => _dateInterval;
		set
		{
			if (string.Equals(_dateInterval, value, StringComparison.Ordinal))
				return;
			_dateInterval = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Assigning a non-null item retitles the page and starts a background chart load for it;
	/// assigning null only stores it. Appliance items match neither type-name case below, so they
	/// go straight to building charts.
	/// </summary>
	public BaseTsiUsageReportItem SelectedReportItem
	{
		get
		{
			return _selectedReportItem;
		}
		set
		{
			if (Equals(_selectedReportItem, value))
				return;
			if (value == _selectedReportItem) return;
			SetProperty(ref _selectedReportItem, value);
			if (value == null) return;

			ReportTitle = value.Title;

			// The runtime type name chooses the no-appliances check below, so renaming the hub or
			// zone item types would silently skip those checks.
			var level = value?.GetType().Name;

			if (Charts == null) return;

			// Both placeholders are cleared first, so the new load decides them afresh instead of
			// keeping the previous selection's state.
			ShowNoAppliances = false;
			ShowNoData = false;

			Logger.LogEvent($"Updating charts for new selection. Range: {SelectedRange.ToString()} Hub Id: {_hubId} SelectedtItem: {SelectedReportItem.Id} Selected Level: {SelectedReportItem?.GetType()}");

			// Bucket size per range: hourly for Last24Hours, 28 days for LastYear, and daily for
			// Last7Days and Last28Days.
			var interval = System.TimeSpan.FromDays(1);

			if (SelectedRange != EnergyUsageReportRange.CustomRange)
			{
				if (SelectedRange == EnergyUsageReportRange.Last24Hours)
				{
					interval = System.TimeSpan.FromHours(1);
				}

				if (SelectedRange == EnergyUsageReportRange.LastYear)
				{
					interval = System.TimeSpan.FromDays(28);
				}
				_gettingReportsFromSelectedReportItem = true;
				// Example: zone A is selected (version 1) and then zone B (version 2) before A's
				// load returns. A sees 1 ≠ 2 and returns early, so B's charts stay on screen.
				var loadVersion = ++_selectedReportItemLoadVersion;
				Task.Run(async () =>
				{
					try
					{
						switch (level)
						{
							case "TsiHubUsageReportItem":
								// All is true on an empty sequence, so a hub whose report lists no
								// zones also shows the no-appliances message.
								if (tsiEnergyUsageReport.ZonesAndAppliances.All(x => x.NumberOfAppliances == 0))
								{
									ShowNoAppliances = true;
								}
								break;

							case "TsiZoneUsageReportItem":
								// First throws InvalidOperationException when no zone in the
								// report has this Id; the catch below logs it and Charts is left
								// as it was.
								if (tsiEnergyUsageReport.ZonesAndAppliances.First(x => x.ZoneId == value.Id).NumberOfAppliances == 0)
								{
									ShowNoAppliances = true;

									// Each chart's series is emptied so the previous selection's
									// lines do not stay visible under the no-appliances message;
									// on Android the legend is hidden as well.
									foreach (var item in Charts)
									{
										item.ChartData = new Syncfusion.Maui.Charts.ChartSeriesCollection();
										if (DeviceInfo.Platform == DevicePlatform.Android && item.Legend != null)
										{
											item.Legend.IsVisible = false;
										}
									}
								}
								break;
						}

						// The window runs from now minus the range's first offset to now minus its
						// second offset in Constants.TimeRanges.
						var charts = await TsiChartDataHelper.GetCharts(SelectedReportItem, DateTime.Now - Constants.TimeRanges[SelectedRange][0], DateTime.Now - Constants.TimeRanges[SelectedRange][1], interval);
						if (loadVersion != _selectedReportItemLoadVersion)
							return;
						Charts = charts;

						// No data means no charts at all, or a hidden first chart while the
						// no-appliances message is not already showing; this keeps the two
						// placeholders from showing together.
						if (!Charts.Any() || (Charts.Any() && !Charts[0].ChartIsVisible && !ShowNoAppliances))
						{
							ShowNoData = true;
						}
						else
						{
							ShowNoData = false;
						}
					}
					catch (Exception ex)
					{
						Logger.LogException(ex);
					}
					finally
					{
						// Only the newest load clears the flag, so an older load finishing late
						// cannot release the load methods while the newest one is still running.
						if (loadVersion == _selectedReportItemLoadVersion)
							_gettingReportsFromSelectedReportItem = false;
					}
				});
			}
			else
			{
				// Custom spans of up to 24 hours use hourly buckets, spans over 203 days use
				// 28-day buckets, and anything in between is daily; e.g. one picked day runs 23 h
				// 59 min, which gives hourly.
				var is24Hours = (SelectedReportItem.CustomEndDate - SelectedReportItem.CustomStartDate) <= System.TimeSpan.FromHours(24) ? true : false;
				var isMonthly = (SelectedReportItem.CustomEndDate - SelectedReportItem.CustomStartDate) > System.TimeSpan.FromDays(203) ? true : false;

				if (is24Hours)
				{
					interval = System.TimeSpan.FromHours(1);
				}

				if (isMonthly)
				{
					interval = System.TimeSpan.FromDays(28);
				}

				Task.Run(async () =>
				{
					try
					{
						switch (level)
						{
							case "TsiHubUsageReportItem":
								if (tsiEnergyUsageReport.ZonesAndAppliances.All(x => x.NumberOfAppliances == 0))
								{
									ShowNoAppliances = true;
								}
								break;

							case "TsiZoneUsageReportItem":
								if (tsiEnergyUsageReport.ZonesAndAppliances.First(x => x.ZoneId == value.Id).NumberOfAppliances == 0)
								{
									ShowNoAppliances = true;
								}
								break;
						}

						// The custom window comes from the selected item's own CustomStartDate and
						// CustomEndDate.
						Charts = await TsiChartDataHelper.GetCharts(SelectedReportItem, SelectedReportItem.CustomStartDate, SelectedReportItem.CustomEndDate, interval);
						if (!Charts.Any() || (Charts.Any() && !Charts[0].ChartIsVisible && !ShowNoAppliances))
						{
							ShowNoData = true;
						}
						else
						{
							ShowNoData = false;
						}
					}
					catch (Exception ex)
					{
						Logger.LogException(ex);
					}
				});
			}
		}
	}

	private bool _showNoAppliances = false;
	public bool ShowNoAppliances
	{
		get => _showNoAppliances;
		set
		{
			if (_showNoAppliances == value)
				return;
			_showNoAppliances = value;
			OnPropertyChanged();
		}
	}

	private bool _showNoData = false;
	public bool ShowNoData
	{
		get => _showNoData;
		set
		{
			if (_showNoData == value)
				return;
			_showNoData = value;
			OnPropertyChanged();
		}
	}

	private ObservableCollection<TsiZoneUsageReportItem> _zonesAndAppliancesItems;
	public ObservableCollection<TsiZoneUsageReportItem> ZonesAndAppliancesItems
	{
		get => _zonesAndAppliancesItems;
		set
		{
			if (Equals(_zonesAndAppliancesItems, value))
				return;

			_zonesAndAppliancesItems = value;
			OnPropertyChanged();
		}
	}

	private bool _redesignFeatureEnabled;
	public bool RedesignFeatureEnabled
	{
		get => _redesignFeatureEnabled;
		set
		{
			if (_redesignFeatureEnabled == value)
				return;
			_redesignFeatureEnabled = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Resolves the hub name first, because the title falls back to it. Then it may start a load
	/// and may trigger a refresh after returning from Settings. Any error goes to HandleError, and
	/// navigation is re-enabled in every case.
	/// </summary>
	public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
	{
		try
		{
			base.ApplyQueryAttributes(parameters);

			if (parameters.ContainsKey("hubId"))
			{
				_hubId = parameters.GetValue<string>("hubId");
				// Catch turns a missing "Hubs" cache key or a read error into an empty list, so
				// the name lookup below falls back to the raw hub id.
				var hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs").Catch(Observable.Return(new List<Hub>()));

				if (hubs == null)
				{
					hubs = new();
				}

				var hub = hubs.FirstOrDefault(x => x.HubId == _hubId);
				HubName = hub?.FriendlyName ?? _hubId;
			}

			if (parameters.ContainsKey("title"))
			{
				ReportTitle = parameters.GetValue<string>("title");
			}
			else
			{
				// With no "title" parameter the hub name is used; if "hubId" was not passed
				// either, HubName keeps its earlier value, which is null on first use.
				ReportTitle = HubName;
			}

			if (parameters.ContainsKey("loadData"))
			{
				// An empty zoneId or applianceId means the report opens at hub level.
				var zoneId = string.Empty;
				var applianceId = string.Empty;

				if (parameters.ContainsKey("zoneId"))
				{
					zoneId = parameters.GetValue<string>("zoneId");
				}

				if (parameters.ContainsKey("applianceId"))
				{
					applianceId = parameters.GetValue<string>("applianceId");
				}

				TsiEnergyUsageReport existingReport = null;
				if (parameters.ContainsKey("existingReport"))
				{
					existingReport = parameters.GetValue<TsiEnergyUsageReport>("existingReport");
				}

				// The call is not awaited, so the finally block below runs while loading
				// continues. The load already holds its arguments, so clearing the dictionary does
				// not affect it.
				GetReportData(existingReport, zoneId, applianceId);
			}

			if (parameters.ContainsKey("returningFromSettings"))
			{
				var profiles = Connectivity.ConnectionProfiles;
				// Refresh only on Wi-Fi, or on cellular when the "ReportsWifiOnly" preference has
				// been set to false; it defaults to true, so a cellular-only device does not
				// refresh by default.
				if (profiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.WiFi) ||
					(!profiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.WiFi) && profiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.Cellular) && Preferences.Get("ReportsWifiOnly", true) != true))
				{
					// Don't await, otherwise we'll start navigating before navigation has finished.
					Task.Run(async () =>
					{
						try
						{
							Logger.LogEvent($"Getting refreshed data after returning from Settings. Range: {_selectedRange} Hub Id: {_hubId}");
							await ExecuteRefreshCommand(false);
						}
						catch (Exception ex)
						{
							Logger.LogException(ex);
						}
					});
				}
			}
		}
		catch (Exception ex)
		{
			HandleError(ex, nameof(ApplyQueryAttributes), nameof(TsiEnergyUsageReportPageViewModel));
		}
		finally
		{
			CanNavigate = true;
			// Clearing the dictionary means a later call with the same instance finds none of
			// these keys and does not repeat the load.
			parameters.Clear();
		}
	}

	void ExecuteApplianceSelected(BaseTsiUsageReportItem item)
	{
		Logger.LogEvent($"Appliance selected changed. Range: {SelectedRange.ToString()} Hub Id: {_hubId} Previous selection: {SelectedReportItem?.Id}, Previous Level: {SelectedReportItem?.GetType()}, New selection: {item.Id}");
		// Assigning through the setter starts the appliance's chart load; re-selecting the current
		// item returns early in the setter.
		SelectedReportItem = item;
	}

	/// <summary>
	/// Keeps at most one zone selected: the newly expanded zone becomes the report item and every
	/// other zone is deselected. If no zone is left selected, CheckNoSelection returns to the hub
	/// report.
	/// </summary>
	void ExecuteZoneSelected(BaseTsiUsageReportItem item)
	{
		try
		{
			if (item.IsSelected)
			{
				Logger.LogEvent($"Zone selected changed. Range: {SelectedRange.ToString()} Hub Id: {_hubId} Previous selection: {SelectedReportItem?.Id}, Previous Level: {SelectedReportItem?.GetType()}, New selection: {item.Id}");
				SelectedReportItem = item;

				foreach (var currentItem in ZonesAndAppliancesItems)
				{
					if (currentItem != item)
					{
						currentItem.IsSelected = false;
					}
				}
			}

			CheckNoSelection();
		}
		catch (Exception ex)
		{
			Logger.LogException(ex);
		}
	}

	/// <summary>
	/// CanNavigate is cleared before the awaited navigation, so a second tap during navigation is
	/// ignored; finally restores it even if navigation throws.
	/// </summary>
	async void ExecuteHelpCommand()
	{
		Logger.LogEvent($"User has pressed the help button. Hub Id: {_hubId}  Range: {SelectedRange.ToString()} Hub Id: {_hubId} SelectedtItem: {SelectedReportItem?.Id} Selected Level: {SelectedReportItem?.GetType()}");
		if (CanNavigate)
		{
			CanNavigate = false;
			try
			{
				Dictionary<string, object> param = new Dictionary<string, object>() { { "cardsList", InfoCardLists.EnergyUsageReportCards} };
				Logger.LogEvent($"Navigating to InfoCardPageViewModel Info card type: EnergyUsageReportCards. Hub Id: {_hubId} Zone Id:  Range: {SelectedRange.ToString()} Hub Id: {_hubId} SelectedtItem: {SelectedReportItem?.Id} Selected Level: {SelectedReportItem?.GetType()}");
				await NavigationService.NavigateAsync("InfoCardPage", param, true);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
			finally
			{
				CanNavigate = true;
			}
		}

	}

	/// <summary>
	/// Example: collapsing the only open zone leaves no selected items, so the hub report is
	/// selected again and its charts reload.
	/// </summary>
	void CheckNoSelection()
	{
		var selected = ZonesAndAppliancesItems.Where(x => x.IsSelected);
		if (!selected.Any())
		{
			SelectedReportItem = HubReport;
		}
	}

	/// <summary>
	/// With a report passed in, it builds items and charts from that report and then refreshes in
	/// the background, or warns about Wi-Fi when the connection does not allow it. Without one, it
	/// hands over to ExecuteFirstLoad, which downloads the data.
	/// </summary>
	async Task GetReportData(TsiEnergyUsageReport existingReport, string zoneId = "", string applianceId = "")
	{
		try
		{
			Logger.LogEvent($"Getting TSI report data. Range: {_selectedRange} Hub Id: {_hubId}");

			var hasExistingReport = false;

			// Ranges other than Last24Hours show whole dates. Last24Hours shows hours, with the
			// start printed at :00 and the end at :59; e.g. an end hour of 15 prints "15:59".
			if (SelectedRange != EnergyUsageReportRange.Last24Hours)
			{
				DateInterval = $"{(DateTime.Now - Constants.TimeRanges[SelectedRange][0]).ToString("dd MMM yyyy")} - {(DateTime.Now - Constants.TimeRanges[SelectedRange][1]).ToString("dd MMM yyyy")}";
			}
			else
			{
				DateInterval = $"{(DateTime.Now - Constants.TimeRanges[SelectedRange][0]).ToString("dd MMM yyyy HH")}:00" +
				$" - {(DateTime.Now - Constants.TimeRanges[SelectedRange][1]).ToString("dd MMM yyyy HH")}:59";
			}

			IsRefreshing = true;

			if (existingReport != null)
			{
				Logger.LogEvent($"Valid data is available in cache. Range: {_selectedRange} Hub Id: {_hubId}");

				hasExistingReport = true;
				tsiEnergyUsageReport = existingReport;
				// Passing null as the previous collection builds fresh items; the last argument
				// marks the 24-hour range.
				ZonesAndAppliancesItems = tsiEnergyUsageReport.GetTsiZoneUsageReportItems(DateTime.Now - Constants.TimeRanges[SelectedRange][0], DateTime.Now - Constants.TimeRanges[SelectedRange][1], null, SelectedRange ==
						FenvoVex.Common.Constants.EnergyUsageReportRange.Last24Hours);

				HubReport = new TsiHubUsageReportItem();
				HubReport.Zones = ZonesAndAppliancesItems;
				HubReport.ReportRange = SelectedRange;
				HubReport.HubName = HubName;
				// The hub is selected first, and the zone or appliance below narrows it. Each
				// assignment starts a setter load, and the version counter keeps only the last
				// one's charts.
				SelectedReportItem = HubReport;

				if (!string.IsNullOrEmpty(zoneId))
				{
					await Task.Delay(100);
					var selectedZone = ZonesAndAppliancesItems.FirstOrDefault(x => x.ZoneId == zoneId);
					// When the zone id is not among the items but an appliance id is given, the
					// appliance is looked up across all zones and its ZoneId is used instead.
					if (selectedZone == null && !string.IsNullOrEmpty(applianceId))
					{
						var appliance = tsiEnergyUsageReport.ZonesAndAppliances.SelectMany(x => x.Appliances).FirstOrDefault(x => x.ApplianceId == applianceId);
						if (appliance != null)
						{
							zoneId = appliance.ZoneId;
							selectedZone = ZonesAndAppliancesItems.FirstOrDefault(x => x.ZoneId == zoneId);
						}
					}
					if (selectedZone != null)
					{
						selectedZone.IsSelected = true;
						SelectedReportItem = selectedZone;

						// An appliance narrows the selection further; if the id is not in the
						// zone, the zone stays selected.
						if (!string.IsNullOrEmpty(applianceId))
						{
							var applianceitem = selectedZone.Appliances.FirstOrDefault(x => x.ApplianceId == applianceId);
							if (applianceitem != null)
							{
								SelectedReportItem = applianceitem;
							}
						}
					}
				}

				Console.WriteLine($"@@@@@@ - Getting charts_{DateTime.Now}");
				// For preset ranges the assignments above set the flag synchronously, so this
				// build runs only if those background loads have already finished.
				if (!_gettingReportsFromSelectedReportItem)
				{
					var charts = await TsiChartDataHelper.GetCharts(SelectedReportItem, DateTime.Now - Constants.TimeRanges[SelectedRange][0], DateTime.Now - Constants.TimeRanges[SelectedRange][1],
						SelectedRange == EnergyUsageReportRange.Last24Hours ? TimeSpan.FromHours(1) : TimeSpan.FromDays(1));
					Console.WriteLine($"@@@@@@ - Finsih charts_{DateTime.Now}");
					Charts = charts;
				}

				if (!string.IsNullOrEmpty(zoneId))
				{
					// FirstOrDefault returns null for an unknown zone, and null does not equal 0,
					// so a missing zone shows no message instead of throwing.
					if (tsiEnergyUsageReport.ZonesAndAppliances.FirstOrDefault(x => x.ZoneId == zoneId)?.NumberOfAppliances == 0)
					{
						ShowNoAppliances = true;
					}
				}
				else if (tsiEnergyUsageReport.ZonesAndAppliances.All(x => x.NumberOfAppliances == 0))
				{
					ShowNoAppliances = true;
				}

				RounderCornerViewColor = Color.FromArgb("#FFC81C5D");
				BackgroundColor = Color.FromArgb("#FFC81C5D");

				FinishedLoading = true;
				if (!_gettingReportsFromSelectedReportItem)
				{
					if (!Charts.Any() || (Charts.Any() && !Charts[0].ChartIsVisible && !ShowNoAppliances))
					{
						ShowNoData = true;
					}
					else
					{
						ShowNoData = false;
					}
				}

				IsRefreshing = false;
			}
			else
			{
				await ExecuteFirstLoad(zoneId, applianceId);
			}

			// The cached report is already on screen, so fresher data is fetched in the background
			// under the same Wi-Fi and cellular rule used in ApplyQueryAttributes.
			if (hasExistingReport)
			{
				var profiles = Connectivity.ConnectionProfiles;
				if (profiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.WiFi) ||
					(!profiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.WiFi) && profiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.Cellular) && Preferences.Get("ReportsWifiOnly", true) != true))
				{
					// Don't await, otherwise we'll start navigating before navigation has finished.
					Task.Run(async () =>
					{
						try
						{
							Logger.LogEvent($"Getting refreshed data after showing data from cache. Range: {_selectedRange} Hub Id: {_hubId}");
							await ExecuteRefreshCommand(false);
						}
						catch (Exception ex)
						{
							Logger.LogException(ex);
						}
					});
				}
				else
				{
					// The warning shows unless the "showWifiMissage" preference has been set to
					// false; it defaults to true.
					var showWifiWarning = Preferences.Get("showWifiMissage", true);
					if (showWifiWarning)
					{
						ShowWifiNotEnabledPopup();
					}
				}
			}
		}
		catch (Exception ex)
		{
			Logger.LogException(ex);
			// Loading is marked finished and the spinner stopped, so the page does not stay in its
			// loading state after a failure.
			FinishedLoading = true;
			IsRefreshing = false;
		}
	}

	/// <summary>
	/// Used after picking a preset range. It recomputes the date label and, only while HasData is
	/// true, rebuilds items and charts for the current selection. HasData is false after a first
	/// load that found no report, which would otherwise leave tsiEnergyUsageReport null here.
	/// </summary>
	async void UpdateCharts()
	{
		try
		{
			if (SelectedRange != EnergyUsageReportRange.Last24Hours)
			{
				DateInterval = $"{(DateTime.Now - Constants.TimeRanges[SelectedRange][0]).ToString("dd MMM yyyy")} - {(DateTime.Now - Constants.TimeRanges[SelectedRange][1]).ToString("dd MMM yyyy")}";
			}
			else
			{
				DateInterval = $"{(DateTime.Now - Constants.TimeRanges[SelectedRange][0]).ToString("dd MMM yyyy HH")}:00" +
				$" - {(DateTime.Now - Constants.TimeRanges[SelectedRange][1]).ToString("dd MMM yyyy HH")}:59";
			}

			if (HasData)
			{
				// The existing collection is passed in, which lets the report method work from the
				// current items instead of starting from null.
				ZonesAndAppliancesItems = tsiEnergyUsageReport.GetTsiZoneUsageReportItems(DateTime.Now - Constants.TimeRanges[SelectedRange][0], DateTime.Now - Constants.TimeRanges[SelectedRange][1], ZonesAndAppliancesItems, (SelectedRange ==
						FenvoVex.Common.Constants.EnergyUsageReportRange.Last24Hours));
				HubReport.ReportRange = SelectedRange;

				// Raising the event without assigning skips the setter, so no background load
				// starts; the chart build below is the only one for this range change.
				OnPropertyChanged(nameof(SelectedReportItem));

				var interval = System.TimeSpan.FromDays(1);

				if (SelectedRange == EnergyUsageReportRange.Last24Hours)
				{
					interval = System.TimeSpan.FromHours(1);
				}

				if (SelectedRange == EnergyUsageReportRange.LastYear)
				{
					interval = System.TimeSpan.FromDays(28);
				}

				var charts = await TsiChartDataHelper.GetCharts(SelectedReportItem, DateTime.Now - Constants.TimeRanges[SelectedRange][0], DateTime.Now - Constants.TimeRanges[SelectedRange][1], interval);

				Charts = charts;

				if (!Charts.Any() || (Charts.Any() && !Charts[0].ChartIsVisible && !ShowNoAppliances))
				{
					ShowNoData = true;
				}
				else
				{
					ShowNoData = false;
				}
			}
		}
		catch (Exception ex)
		{
			Logger.LogException(ex);
		}
	}

	/// <summary>
	/// Downloads and caches a 28-day aggregated report at 10-minute intervals with the previous
	/// period included. It then reads the report back from the cache and builds the page from it.
	/// If nothing is cached, the page switches to its no-data look and HasData goes false.
	/// </summary>
	async Task ExecuteFirstLoad(string zoneId, string applianceId)
	{
		try
		{
			Logger.LogEvent($"Requesting new data as none was available in cache. Range: {_selectedRange} Hub Id: {_hubId}");

			TsiEnergyUsageReportRequestForHub request = new TsiEnergyUsageReportRequestForHub();

			request.HubId = _hubId;
			// Start is midnight 28 days back, end is now, so the first day is whole.
			request.StartDate = (DateTime.Now - TimeSpan.FromDays(28)).Date;
			request.EndDate = DateTime.Now;
			request.TsiReportType = TsiReportType.Aggregated;
			request.Interval = TimeSpan.FromMinutes(10);
			request.IncludePreviousPeriod = true;

			// Zones are cached under "Zones" plus the hub id; a cache miss becomes an empty list
			// through Catch, which triggers the zone download before the report request.
			var existingZones = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{_hubId}").Catch(Observable.Return(new List<Zone>()));

			if (!existingZones.Any())
			{
				// Download zones first
				await BackgroundDownloadService.GetData<List<Zone>>(_apiService, _hubId, nameof(_apiService.GetZonesForHub), async result =>
				{
					await BlobCache.LocalMachine.InsertObject<List<Zone>>($"Zones{_hubId}", result);
				});
			}

			// StoreDataAndNotify caches the result and sends ReportsReadyMessage for this hub.
			await BackgroundDownloadService.GetData<TsiEnergyUsageReport>(_apiService, request, nameof(_apiService.GetTsiEnergyUsageReport), StoreDataAndNotify());

			// The report is read back from the cache rather than taken from the download, so a
			// failed download with nothing cached yields null here.
			var tsiUsageReport = await TsiCacheHelper.GetTsiUsageReport(_hubId);

			tsiEnergyUsageReport = tsiUsageReport;

			if (tsiEnergyUsageReport == null)
			{
				// No-data styling differs by platform: iOS gets a black background with a rounded
				// view of radius 15, while other platforms only change the background colour.
				if (DeviceInfo.Platform == DevicePlatform.iOS)
				{
					BackgroundColor = Colors.Black;
					RounderCornerViewRadius = 15;
					RounderCornerViewColor = Color.FromArgb("#FFF2F2F6");
				}
				else
				{
					BackgroundColor = Color.FromArgb("#FFF2F2F6");
				}

				BarPadding = new Thickness(10, 10, 0, 0);
				TitleColor = Colors.Black;
				RounderCornerViewColor = Color.FromArgb("#FFF2F2F6");

				// HasData false makes UpdateCharts skip its rebuild later.
				HasData = false;
				FinishedLoading = true;
				IsRefreshing = false;
				return;
			}

			ZonesAndAppliancesItems = tsiEnergyUsageReport?.GetTsiZoneUsageReportItems(DateTime.Now - Constants.TimeRanges[SelectedRange][0], DateTime.Now - Constants.TimeRanges[SelectedRange][1], null, SelectedRange ==
					FenvoVex.Common.Constants.EnergyUsageReportRange.Last24Hours);

			HubReport = new TsiHubUsageReportItem();
			HubReport.Zones = ZonesAndAppliancesItems;
			HubReport.HubId = _hubId;
			HubReport.ReportRange = SelectedRange;
			HubReport.HubName = HubName;
			SelectedReportItem = HubReport;

			if (!string.IsNullOrEmpty(zoneId))
			{
				await Task.Delay(100);
				// Unlike GetReportData, First throws here when the zone or appliance id is
				// unknown; the catch logs it, and finally still clears the loading state.
				var selectedZone = ZonesAndAppliancesItems.First(x => x.ZoneId == zoneId);
				selectedZone.IsSelected = true;
				SelectedReportItem = selectedZone;

				if (!string.IsNullOrEmpty(applianceId))
				{
					SelectedReportItem = selectedZone.Appliances.First(x => x.ApplianceId == applianceId);
				}
			}

			if (!_gettingReportsFromSelectedReportItem)
			{
				var charts = await TsiChartDataHelper.GetCharts(SelectedReportItem, DateTime.Now - Constants.TimeRanges[SelectedRange][0], DateTime.Now - Constants.TimeRanges[SelectedRange][1], SelectedRange == EnergyUsageReportRange.Last24Hours ? TimeSpan.FromHours(1) : TimeSpan.FromDays(1));
				Charts = charts;
			}

			if (!string.IsNullOrEmpty(zoneId))
			{
				if (tsiEnergyUsageReport.ZonesAndAppliances.First(x => x.ZoneId == zoneId).NumberOfAppliances == 0)
				{
					ShowNoAppliances = true;
				}
			}
			else if (tsiEnergyUsageReport.ZonesAndAppliances.All(x => x.NumberOfAppliances == 0))
			{
				ShowNoAppliances = true;
			}

			if (!_gettingReportsFromSelectedReportItem)
			{
				if (!Charts.Any() || (Charts.Any() && !Charts[0].ChartIsVisible && !ShowNoAppliances))
				{
					ShowNoData = true;
				}
				else
				{
					ShowNoData = false;
				}
			}

			RounderCornerViewColor = Color.FromArgb("#FFC81C5D");
			BackgroundColor = Color.FromArgb("#FFC81C5D");

			FinishedLoading = true;
			IsRefreshing = false;
		}
		catch (Exception ex)
		{
			Logger.LogException(ex);
		}
		finally
		{
			// Repeating these in finally covers the early no-data return and any exception, so the
			// spinner always stops.
			FinishedLoading = true;
			IsRefreshing = false;
		}
	}

	/// <summary>
	/// Downloads a fresh 28-day report for the hub into the cache. A refresh the user asked for
	/// (showRefreshing) shows the spinner and loads the new data at once; a background refresh only
	/// raises NewDataAvailable so the user can load it.
	/// </summary>
	async Task ExecuteRefreshCommand(bool showRefreshing)
	{
		try
		{
			IsRefreshing = showRefreshing;
			// A user refresh before any report has loaded runs the full first load instead,
			// including the zone download.
			if (showRefreshing && tsiEnergyUsageReport == null)
			{
				await ExecuteFirstLoad(string.Empty, string.Empty);
				return;
			}

			var request = new TsiEnergyUsageReportRequestForHub
			{
				HubId = _hubId,
				StartDate = (DateTime.Now - TimeSpan.FromDays(28)).Date,
				EndDate = DateTime.Now,
				TsiReportType = TsiReportType.Aggregated,
				Interval = TimeSpan.FromMinutes(10),
				IncludePreviousPeriod = true
			};

			// A false result from GetData ends the refresh without touching the screen; finally
			// still turns the spinner off.
			if (!await BackgroundDownloadService.GetData<TsiEnergyUsageReport>(_apiService, request, nameof(_apiService.GetTsiEnergyUsageReport), StoreData()))
			{
				return;
			}

			if (showRefreshing)
			{
				DoLoadNewData();
			}
			else
			{
				// A background refresh only flags the new data, so the charts the user is viewing
				// do not change under them.
				NewDataAvailable = true;
			}
		}
		catch (Exception ex)
		{
			Logger.LogException(ex);
		}
		finally
		{
			IsRefreshing = false;
		}
	}

	/// <summary>
	/// Returns the download callback that caches the report under the current hub id without
	/// sending any message.
	/// </summary>
	Func<TsiEnergyUsageReport, Task> StoreData()
	{
		Func<TsiEnergyUsageReport, Task> StoreDataReturn = async (result) =>
		{
			await TsiCacheHelper.StoreUsageReport(result, _hubId);
		};

		return StoreDataReturn;
	}

	/// <summary>
	/// Same as StoreData, but also broadcasts ReportsReadyMessage with the hub id through the weak
	/// reference messenger once the report is cached.
	/// </summary>
	Func<TsiEnergyUsageReport, Task> StoreDataAndNotify()
	{
		Func<TsiEnergyUsageReport, Task> StoreDataReturn = async (result) =>
		{
			await TsiCacheHelper.StoreUsageReport(result, _hubId);
			WeakReferenceMessenger.Default.Send(new FenvoVex.Common.Constants.MessengerTypes.ReportsReadyMessage(_hubId));
		};

		return StoreDataReturn;
	}

	/// <summary>
	/// Re-reads the cached report and rebuilds items and charts for the current range and
	/// selection. FinishedLoading stays false until finally, even on error.
	/// </summary>
	async void DoLoadNewData()
	{
		try
		{
			NewDataAvailable = false;
			FinishedLoading = false;
			var tsiUsageReport = await TsiCacheHelper.GetTsiUsageReport(_hubId);

			tsiEnergyUsageReport = tsiUsageReport;

			if (SelectedRange != EnergyUsageReportRange.CustomRange)
			{
				ZonesAndAppliancesItems = tsiEnergyUsageReport.GetTsiZoneUsageReportItems(DateTime.Now - Constants.TimeRanges[SelectedRange][0], DateTime.Now - Constants.TimeRanges[SelectedRange][1], ZonesAndAppliancesItems, (SelectedRange ==
						FenvoVex.Common.Constants.EnergyUsageReportRange.Last24Hours));

				OnPropertyChanged(nameof(SelectedReportItem));

				var interval = System.TimeSpan.FromDays(1);

				if (SelectedRange == EnergyUsageReportRange.Last24Hours)
				{
					interval = System.TimeSpan.FromHours(1);
				}

				if (SelectedRange == EnergyUsageReportRange.LastYear)
				{
					interval = System.TimeSpan.FromDays(28);
				}

				var charts = await TsiChartDataHelper.GetCharts(SelectedReportItem, DateTime.Now - Constants.TimeRanges[SelectedRange][0], DateTime.Now - Constants.TimeRanges[SelectedRange][1], interval);

				Charts = charts;

				if (!Charts.Any() || (Charts.Any() && !Charts[0].ChartIsVisible && !ShowNoAppliances))
				{
					ShowNoData = true;
				}
				else
				{
					ShowNoData = false;
				}
			}
			else
			{
				// A custom range uses the dates stored on HubReport by the range dialog, not those
				// on the selected zone or appliance.
				var selectedStartDate = HubReport.CustomStartDate;
				var selectedEndDate = HubReport.CustomEndDate;

				// The same thresholds as elsewhere: up to 24 hours gives hourly labels and
				// buckets, over 203 days gives 28-day buckets and the monthly flag for the items.
				var is24Hours = (selectedEndDate - selectedStartDate) <= System.TimeSpan.FromHours(24) ? true : false;
				var isMonthly = (selectedEndDate - selectedStartDate) > System.TimeSpan.FromDays(203) ? true : false;

				if (!is24Hours)
				{
					DateInterval = $"{selectedStartDate.ToString("dd MMM yyyy")} - {selectedEndDate.ToString("dd MMM yyyy")}";
				}
				else
				{
					DateInterval = $"{selectedStartDate.ToString("dd MMM yyyy HH")}:00" +
					$" - {selectedEndDate.ToString("dd MMM yyyy HH")}:59";
				}

				ZonesAndAppliancesItems = tsiEnergyUsageReport.GetTsiZoneUsageReportItems(selectedStartDate, selectedEndDate, ZonesAndAppliancesItems, is24Hours, isMonthly);

				OnPropertyChanged(nameof(SelectedReportItem));

				var interval = System.TimeSpan.FromDays(1);


				if (is24Hours)
				{
					interval = System.TimeSpan.FromHours(1);
				}

				if (isMonthly)
				{
					interval = System.TimeSpan.FromDays(28);
				}

				var charts = await TsiChartDataHelper.GetCharts(SelectedReportItem, selectedStartDate, selectedEndDate, interval);

				Charts = charts;

				if (!Charts.Any() || (Charts.Any() && !Charts[0].ChartIsVisible && !ShowNoAppliances))
				{
					ShowNoData = true;
				}
				else
				{
					ShowNoData = false;
				}
			}
		}
		catch (Exception ex)
		{
			Logger.LogException(ex);
		}
		finally
		{
			FinishedLoading = true;
		}
	}

	/// <summary>
	/// Shows a dialog with five range buttons. Each preset button sets the range and starts
	/// UpdateCharts without awaiting it. Each log line runs before the assignment, so it records
	/// the range being replaced.
	/// </summary>
	async void ExecuteOpenSelectRangeCommand()
	{
		Logger.LogEvent($"User pressed open select range button. Range: {SelectedRange.ToString()} Hub Id: {_hubId}");
		if (CanNavigate)
		{
			CanNavigate = false;
			try
			{
				var contextDialogConfig = new DialogConfig();
				var dialogItems = new List<ButtonConfig>();
				dialogItems.Add(new ButtonConfig { Text = LanguageResources.Last24Hours, ButtonAction = () =>
				{
					Logger.LogEvent($"Updating data range. Range: {SelectedRange.ToString()} Hub Id: {_hubId}");
					SelectedRange = EnergyUsageReportRange.Last24Hours;
					UpdateCharts();
					return Task.CompletedTask;
				}});

				dialogItems.Add(new ButtonConfig { Text = LanguageResources.Last7Days, ButtonAction = () =>
				{
					Logger.LogEvent($"Updating data range. Range: {SelectedRange.ToString()} Hub Id: {_hubId}");
					SelectedRange = EnergyUsageReportRange.Last7Days;
					UpdateCharts();
					return Task.CompletedTask;
				}});

				dialogItems.Add(new ButtonConfig { Text = LanguageResources.Last28Days, ButtonAction = () =>
				{
					Logger.LogEvent($"Updating data range. Range: {SelectedRange.ToString()} Hub Id: {_hubId}");
					SelectedRange = EnergyUsageReportRange.Last28Days;
					UpdateCharts();
					return Task.CompletedTask;
				}});

				dialogItems.Add(new ButtonConfig { Text = LanguageResources.LastYear, ButtonAction = () =>
				{
					Logger.LogEvent($"Updating data range. Range: {SelectedRange.ToString()} Hub Id: {_hubId}");
					SelectedRange = EnergyUsageReportRange.LastYear;
					UpdateCharts();
					return Task.CompletedTask;
				}});

				dialogItems.Add(new ButtonConfig { Text = LanguageResources.CustomRange, ButtonAction = async () =>
				{
					Logger.LogEvent($"Updating data range. Range: {SelectedRange.ToString()} Hub Id: {_hubId}");
					// The calendar runs from the hub's installation date to today at midnight;
					// e.g. a hub installed today at 09:00 gets its maximum at 09:00 tomorrow
					// instead.
					var minimumDate = tsiEnergyUsageReport.Hub.InstallationDate.Value;

					var maximumDate = minimumDate.Date != DateTime.Now.Date ? DateTime.Now.Date : minimumDate + TimeSpan.FromHours(24) ;

					var result = await _popupService.ShowPopupAsync(new DialogCalendarPicker(minimumDate, maximumDate, Syncfusion.Maui.Calendar.CalendarSelectionMode.Range));

					if (result != null)
					{
						var selectedStartDate = ((List<DateTime?>)result)[0].Value;
						// The end is pushed to 23:59 of the picked day so the window covers that
						// whole day; e.g. picking one day for both ends gives 23 h 59 min, which
						// is hourly and shows "00:00 - 23:59".
						var selectedEndDate = ((List<DateTime?>)result)[1].Value + TimeSpan.FromHours(23).Add(TimeSpan.FromMinutes(59));

						var is24Hours = (selectedEndDate - selectedStartDate) <= System.TimeSpan.FromHours(24) ? true : false;
						var isMonthly = (selectedEndDate - selectedStartDate) > System.TimeSpan.FromDays(203) ? true : false;

						// The range is set before the telemetry check below, so the labels switch
						// to the custom titles even when no data follows.
						SelectedRange = EnergyUsageReportRange.CustomRange;

						if (!is24Hours)
						{
							DateInterval = $"{selectedStartDate.ToString("dd MMM yyyy")} - {selectedEndDate.ToString("dd MMM yyyy")}";
						}
						else
						{
							DateInterval = $"{selectedStartDate.ToString("dd MMM yyyy HH")}:00" +
							$" - {selectedEndDate.ToString("dd MMM yyyy HH")}:59";
						}

						// With no appliance telemetry, only the label and range change, and the
						// current items and charts stay.
						if (!tsiEnergyUsageReport.ApplianceTelemetryData.Any())
						{
							return;
						}
						ZonesAndAppliancesItems = tsiEnergyUsageReport.GetTsiZoneUsageReportItems(selectedStartDate, selectedEndDate, ZonesAndAppliancesItems, is24Hours, isMonthly);
						HubReport.ReportRange = SelectedRange;
						// The custom dates are stored on HubReport, where DoLoadNewData reads them
						// on a later reload.
						HubReport.CustomStartDate = selectedStartDate;
						HubReport.CustomEndDate = selectedEndDate;

						OnPropertyChanged(nameof(SelectedReportItem));

						var interval = System.TimeSpan.FromDays(1);

						if (is24Hours)
						{
							interval = System.TimeSpan.FromHours(1);
						}

						if (isMonthly)
						{
							interval = System.TimeSpan.FromDays(28);
						}

						var charts = await TsiChartDataHelper.GetCharts(SelectedReportItem, selectedStartDate, selectedEndDate, interval);

						Charts = charts;

						if (!Charts.Any() || (Charts.Any() && !Charts[0].ChartIsVisible && !ShowNoAppliances))
						{
							ShowNoData = true;
						}
						else
						{
							ShowNoData = false;
						}
					}
				}});

				contextDialogConfig.Buttons = dialogItems;

				// Navigation stays blocked until this dialog closes, because finally restores
				// CanNavigate only after the await.
				await _popupService.ShowPopupAsync(new ContextDialog(contextDialogConfig));
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
			finally
			{
				CanNavigate = true;
			}
		}
	}

	/// <summary>
	/// An informational dialog with one primary OK button and no action attached; errors while
	/// showing it are only logged.
	/// </summary>
	async void ShowWifiNotEnabledPopup()
	{
		Logger.LogEvent($"Showing Wifi not enabled pop up.");
		try
		{
			var commonDialogConfig = new DialogConfig(LanguageResources.NotWifiConnectionTitle, LanguageResources.AutomaticDownloadWifiMessage);
			var buttons = new List<ButtonConfig>();
			buttons.Add(new ButtonConfig { Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary });
			commonDialogConfig.Buttons = buttons;

			await _popupService.ShowPopupAsync(new MessageDialog(commonDialogConfig));
		}
		catch (Exception ex)
		{
			Logger.LogException(ex);
		}
	}
}
