/*
 * Drives a page for one selected appliance, bound to the view model that the page also keeps in a
 * private property. Size and layout events set the sidebar column width, the mode button sizes and
 * which orientation template shows. Arriving by navigation may rebuild the local SSL connection,
 * refresh the timer schedule or report a locked mode on return, and reload faults.
 * AnimateObjectPanning, reached from several events, moves the signal image and sets the view
 * model's weak-signal, local-mode-unavailable and offline flags.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Behaviors;
using FenvoVex.Common.WifiEnums;
using FenvoVex.Controls;
using FenvoVex.Model;
using FenvoVex.ViewModels;
using FFImageLoading;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplianceOverviewPage : BaseContentPage
    {
        /// <summary>
        /// The same view model instance becomes the binding context and the backing property, and
        /// it must be non-null because its PageReappeared event is subscribed straight away.
        /// </summary>
        public ApplianceOverviewPage(ApplianceOverviewPageViewModel applianceOverviewPageViewModel)
        {
            InitializeComponent();
            BindingContext = ApplianceOverviewPageViewModel = applianceOverviewPageViewModel;
            ApplianceOverviewPageViewModel.PageReappeared += ApplianceOverviewPageViewModel_PageReappeared;

            // Before the first layout the container width is -1, so this early call returns
            // without change and the LayoutChanged handler applies the width once it is known.
            DetermineSideBarVisibility();
            LayoutChanged += ApplianceOverviewPage_LayoutChanged;
        }

        private void ApplianceOverviewPage_LayoutChanged(object sender, EventArgs e)
        {
            DetermineSideBarVisibility();
        }

        private void DetermineSideBarVisibility()
        {
            //Was not correctly detecting the width for the first time using this page
            if (MasterDetailContainer == null || MasterDetailContainer.Width == -1)
            {
                return;
            }

            // Widths strictly above 775 get a star column and anything else sizes to content, so
            // 800 gives Star and 775 gives Auto. OnSizeAllocated also writes this column width,
            // and whichever runs last wins.
            SideBarColumn.Width = MasterDetailContainer.Width > 775 ? GridLength.Star : GridLength.Auto;
        }

        protected override void OnAppearing()
        {
            DetermineSideBarVisibility();

            // A schedule is built only once, so later appearances keep the existing SetSchedule.
            // SelectedAppliance is dereferenced without a null check here, unlike in the
            // navigation and panning code.
            if(ApplianceOverviewPageViewModel.SetSchedule == null)
            {
                ApplianceConfig applianceConfig = ApplianceConfig.ConvertFromApplianceSystemConfig(
                        ApplianceOverviewPageViewModel.SelectedAppliance.SystemConfig,
                        ApplianceOverviewPageViewModel.SelectedAppliance.Location);

                // The timer slot at the integer value of SelectedTimerMode is overwritten with the
                // view model's current TimerSchedule, replacing whatever the converted system
                // config held for that mode.
                applianceConfig.Timers[(int)ApplianceOverviewPageViewModel.SelectedTimerMode] = 
                    ApplianceOverviewPageViewModel.TimerSchedule;

                ApplianceOverviewPageViewModel.SetSchedule = applianceConfig;
            }
            base.OnAppearing();
        }

        protected async override void OnDisappearing()
        {
            // The base call runs only after the timer schedule page has finished its own
            // disappearing work.
            await ApplianceOverviewPageViewModel.TimerSchedulePage.OnDisappearing();
            //DO NOT UNSUBCRIBE FROM THE GET/APPLY APP PARAMS - this will cause them to not be updated if they are off screen during an app params change
            base.OnDisappearing();
        }

        private ApplianceOverviewPageViewModel ApplianceOverviewPageViewModel { get; set; }
      
        #region Handling Objects Panning
        private void ApplianceOverviewPageViewModel_PageReappeared(object sender, EventArgs e)
        {
            AnimateObjectPanning();
        }
        #endregion


        #region Handling Firing of Load/Retry data on navigate
        protected async override void OnNavigatedTo(NavigatedToEventArgs args)
        {
            //The device has gone to sleep and woke up or the app has been foregrounded, reconnect ssl
            if (ApplianceOverviewPageViewModel.SelectedAppliance != null && ApplianceOverviewPageViewModel.SelectedAppliance.IsLocalMode &&
                ApplianceOverviewPageViewModel.SelectedAppliance.IsNetworkOperational && ApplianceOverviewPageViewModel.SelectedAppliance.LocalModeViewModel.RequiresSSLReconnection)
            {
                // Reconnection happens only for an appliance in local mode with a working network
                // that reports it needs it, and it is awaited before any of the state below is
                // refreshed.
                await ApplianceOverviewPageViewModel.SelectedAppliance.LocalModeViewModel.RecreateSSLConnectionAsync(false);
            }

            // Arrivals sent from the SideBar only re-run the panning. Other arrivals refresh state
            // only when returning by Back or from a modal.
            if (!(args.Sender is SideBar))
            {
                if (args.NavigationType == NavigationType.ModalReturn || args.NavigationType == NavigationType.Back)
                {
                    if (ApplianceOverviewPageViewModel.SelectedAppliance != null)
                    {
                        AnimateObjectPanning();

                        if (ApplianceOverviewPageViewModel.SelectedAppliance.ApplianceOpMode == ApplianceOperationalMode.TIMER && ApplianceOverviewPageViewModel.SelectedTimerMode == TimerMode.NORMAL)
                        {
                            // The shadow commands service and the appliance are handed to the
                            // timer schedule view model before PageReturned, so it reloads against
                            // the current appliance.
                            ApplianceOverviewPageViewModel.TimerSchedulePage.TimerSchedulePageViewModel.ApplianceShadowCommandsService = ApplianceOverviewPageViewModel.SelectedAppliance.ShadowCommandsService;
                            ApplianceOverviewPageViewModel.TimerSchedulePage.TimerSchedulePageViewModel.Appliance = ApplianceOverviewPageViewModel.SelectedAppliance;
                            ApplianceOverviewPageViewModel.TimerSchedulePage.TimerSchedulePageViewModel.PageReturned(EventArgs.Empty);
                        }
                        else if (ApplianceOverviewPageViewModel.SelectedAppliance.ApplianceOpMode == ApplianceOperationalMode.MANUAL && ApplianceOverviewPageViewModel.SelectedAppliance.CurrentApplianceDetails.ApplianceIsLocked)
                        {
                            // A locked appliance in manual mode gets the locked popup on every
                            // return to this page.
                            OnModeLocked();
                        }
                    }
                }
            }
            else
            {
                AnimateObjectPanning();
            }

            if (!(args.Sender is SideBar))
            {
                // Null-conditional access yields null for a missing appliance or info, and a null
                // or empty id skips all fault handling.
                string applianceId = ApplianceOverviewPageViewModel.SelectedAppliance?.Info?.DeviceId;
                if (!string.IsNullOrEmpty(applianceId))
                {
                    // Check for appliance id messages and update a column in that table based on the time they were sent..
                    // They will be actioned the next time the app is opened or foregrounded
                    // Once actioned reset the column to null
                    try
                    {
                        // Check database for faults
                        ApplianceOverviewPageViewModel.SelectedAppliance.DetermineFaults((ApplianceOperationalMode)ApplianceOverviewPageViewModel.SelectedAppliance.ApplianceOpMode);
                        // update faults view
                        if (ApplianceOverviewPageViewModel.SelectedAppliance.CurrentApplianceDetails.UserErrors.Count > 0)
                        {
                            // The faults view is loaded only when user errors exist, and with zero
                            // errors it is left as it was.
                            ApplianceOverviewPageViewModel.FaultsView.LoadExistingFaults(ApplianceOverviewPageViewModel.SelectedAppliance);
                        }

                        // With the appliance OFF, the temperature read error and both temperatures
                        // are cleared and a cleared FAULT_NONE state is reported for OFF mode.
                        if (ApplianceOverviewPageViewModel.SelectedAppliance.ApplianceOpMode == ApplianceOperationalMode.OFF)
                        {
                            ApplianceOverviewPageViewModel.SelectedAppliance.UpdateTemperatureReadError = false;
                            ApplianceOverviewPageViewModel.SelectedAppliance.CurrentApplianceDetails.CurrentTemperature = null;
                            ApplianceOverviewPageViewModel.SelectedAppliance.CurrentApplianceDetails.TargetTemperature = null;
                            ApplianceOverviewPageViewModel.SelectedAppliance.FaultStateChanged(ApplianceFault.FAULT_NONE, ApplianceErrorState.ERROR_STATE_CLEARED,
                                ApplianceOperationalMode.OFF, false);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception from the fault work is logged, and navigation still
                        // reaches the base call.
                        await FenvoVex.Log.LogCrashError(e, "ApplianceOverviewPage.cs", "OnNavigatedTo", "try/catch error - To do with fault data retrieval from the database");
                    }
                }
            }

            base.OnNavigatedTo(args);
        }
        #endregion

        #region Handling Firing of Load/Retry data on the end time timer fade out
        private void OnTimerFaded(object sender, EventArgs e)
        {
            // When the end time display finishes fading, a new app params request is made through
            // TryExecute.
            ApplianceOverviewPageViewModel.RequestAppParamsCommand.TryExecute();
        }
        #endregion

        #region Handling Firing of Load/Retry data on lock removal

        protected override async void NotifyUser(string title, string message)
        {
            // The popup offers a single Close button, and the base notification runs after the
            // popup call completes.
            await PopupHandler.SetButtonAndPopupMessages(title, message, "Close", new ValueTask<int>(-1));
            base.NotifyUser(title, message);
        }

        public void OnModeLocked()
        {
            // The alert is hidden first so it is not shown alongside the locked popup.
            ApplianceOverviewPageViewModel.AlertViewModel.Hide();
            NotifyUser("Appliance Locked", "The appliance needs to be unlocked before you can access this feature");
        }

        #endregion

        #region Animation Visibility etc
        private void AnimateObjectPanning()
        {
            if (ApplianceOverviewPageViewModel.SelectedAppliance != null)
            {
                if (ApplianceOverviewPageViewModel.SelectedAppliance.IsLocalMode)
                {
                    // Extended local mode uses half of the weak-signal reduced range limit, and
                    // otherwise a selected access point gives 0 and anything else gives 50.
                    double rangePercentage = (ApplianceOverviewPageViewModel.SelectedAppliance.IsLocalModeExtended) ?
                        (ApplianceOverviewPageViewModel.SelectedAppliance.LocalModeViewModel.WeakSignalReducedRangeLimitPercentage / 2) :
                        (ApplianceOverviewPageViewModel.SelectedAppliance.IsAccessPointSelected ? 0 : 50);

                    //If using firefox then use percentage value
                    if (SignalImage.Source.ToString().ToLower().Contains("firefox") && rangePercentage != 0)
                    {
                        // Only taken when the image source string contains "firefox" and the range
                        // is non-zero. A zero range always falls to the pixel branch below.
                        PanTo(false, SignalImage, rangePercentage + "%");
                    }
                    else
                    {
                        //If using IE Chrome etc then use the pixels value
                        double percentageMoved = rangePercentage / 100;
                        // The travel span is two thirds of the display width in pixels. Example:
                        // width 1080 and range 50 give 0.5 × 719.93 ≈ 359.96, which is capped to
                        // 120px.
                        double totalRange = DeviceDisplay.MainDisplayInfo.Width * 0.6666;
                        double rangeMoved = percentageMoved * totalRange;

                        if(rangeMoved > 120)
                        {
                            rangeMoved = 120;
                        }

                        PanTo(false, SignalImage, rangeMoved + "px");
                    }

                    // A network strength below 3 shows the weak-signal text box, and 3 or above
                    // hides it.
                    if (ApplianceOverviewPageViewModel.SelectedAppliance.CurrentNetworkStrength < 3)
                    {
                        ApplianceOverviewPageViewModel.InRangeInvalidText = "The signal is weak on this device because it is too far away from the available access point(s). Try connecting this device from closer to the appliance. Press the help button for detailed instructions.";
                        ApplianceOverviewPageViewModel.InRangeInfoBoxIsVisible = true;
                    }
                    else
                    {
                        ApplianceOverviewPageViewModel.InRangeInfoBoxIsVisible = false;
                    }
                }
                else
                {
                    // In this code the unavailable box is only ever set true and never reset here.
                    // It needs no local attempt, a cloud-only appliance and a timed-out IP
                    // exchange.
                    if (!HasLocalModeBeenAttempted() && ApplianceOverviewPageViewModel.SelectedAppliance.IsCloudOnly && ApplianceOverviewPageViewModel.SelectedAppliance.IsIpExchangeTimedOut && !ApplianceOverviewPageViewModel.SelectedAppliance.IsLocalMode)
                    {
                        ApplianceOverviewPageViewModel.LocalModeNotAvailableBoxVisible = true;
                    }

                    ApplianceOverviewPageViewModel.InRangeInfoBoxIsVisible = false;
                }

                // Offline is shown only when both the current details and the previous heartbeat
                // report offline, so a single offline heartbeat does not flag it.
                if(ApplianceOverviewPageViewModel.SelectedAppliance.CurrentApplianceDetails.ApplianceIsOffline  && ApplianceOverviewPageViewModel.SelectedAppliance.CurrentApplianceDetails.wasOfflineLastHeartbeat)
                {
                    ApplianceOverviewPageViewModel.ApplianceIsOffline = true;
                }
                else
                {
                    ApplianceOverviewPageViewModel.ApplianceIsOffline = false;
                }
            }
               
        }

        private bool HasLocalModeBeenAttempted()
        {
            if (ApplianceOverviewPageViewModel.SelectedAppliance != null)
            {
                // True when connected, or when an attempt is still in progress, or when the
                // explicit local-failed dialog flag is set, so a reset ConnectAttempted still
                // counts as an attempt.
                return ApplianceOverviewPageViewModel.SelectedAppliance.LocalModeViewModel.Connected ||
                    (ApplianceOverviewPageViewModel.SelectedAppliance.LocalModeViewModel.ConnectAttempted &&
                        ApplianceOverviewPageViewModel.SelectedAppliance.LocalModeViewModel.Connecting)
                    //Solves issue where local mode is attempted but fails then the connection url dialog is displayed in wifi then the page is navigated 
                    //away from which causes the connect attempted to be reset to false but there was still an attempt
                    || ApplianceOverviewPageViewModel.SelectedAppliance.LocalFailedDialogExplicitAsk;
            }

            return false;
        }

        #endregion

        #region Event Methods
        protected override void OnSizeAllocated(double width, double height)
        {
            // Sizes of -1 mean layout has not happened yet, so nothing is resized or panned.
            if (width != -1 && height != -1)
            {
                // Heights come from the page height plus the main page header, which requires
                // App.Current.MainPage to be a MainPage. Example: height 700 and header 100 give
                // 800/7.15 + 5 ≈ 116.9 for the button and 800/3.15 ≈ 254 for the summary, and
                // width 1260 gives a button width of 200.
                ModeButton.HeightRequest = ((height + ((FenvoVex.Views.MainPage)App.Current.MainPage).HeaderHeight) / 7.15) + 5;
                ModeButton.WidthRequest = width / 6.3;
                ModeSummaryPoints.HeightRequest = (height + ((FenvoVex.Views.MainPage)App.Current.MainPage).HeaderHeight) / 3.15;

                DetectOrientation(width);
                // This overrides the star or auto width from DetermineSideBarVisibility until the
                // next layout change runs that method again.
                SideBarColumn.Width = SideBar.Width + 20;

                AnimateObjectPanning();
            }

            base.OnSizeAllocated(width, height);
        }

        private void DetectOrientation(double width)
        {
            // The mode text is refreshed only while the summary is visible.
            if (ApplianceOverviewPageViewModel.ModeSummaryVisible)
            {
                ApplianceOverviewPageViewModel.ModeSummaryInvalidText = GetModeText();
            }

            // Unknown orientation counts as landscape, so on such displays the landscape template
            // shows and the portrait one is hidden.
            LandscapeTemplate.IsVisible = (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape
             || DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Unknown) && width != -1;
            PortraitTemplate.IsVisible = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait;
        }
        protected override void OnOrientationNotification(string orientation)
        {
            // Orientation changes are only passed on to the base page, and the layout here is
            // updated through OnSizeAllocated instead.
            base.OnOrientationNotification(orientation);

        }
        #endregion
    }
}
