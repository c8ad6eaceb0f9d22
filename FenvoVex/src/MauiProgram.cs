/*
 * Builds the MAUI application at startup. It first configures the builder with the app class, the
 * community toolkit, Syncfusion core, image loading and two safe-area effects. It then runs
 * one-time global setup for culture, the Akavache cache, App Center, the Syncfusion license and
 * Android label truncation, and fills the dependency-injection container with services, pages and
 * view models. CreateMauiApp calls these steps in a fixed order before Build, so everything they
 * configure or register is in place before the first page or service is resolved. Both the App
 * Center start and the route choice for the startup pages read settings from the same
 * PublicClientSingleton configuration object.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core.Hosting;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Effects;
using FenvoVex.Controls;
using FenvoVex.MsalClient;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services;
using FenvoVex.Services.Interfaces;
using FenvoVex.ViewModels;
using FenvoVex.ViewModels.TimeSeriesReports;
using FenvoVex.Views;
using FenvoVex.Views.TimeSeriesReports;
using FFImageLoading.Maui;
using Microsoft.Extensions.Logging;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Syncfusion.Maui.Core.Hosting;
using Akavache;
using System;
using System.Reactive;
using System.Globalization;
using Syncfusion.Licensing;
using Microsoft.Extensions.DependencyInjection;
using AndroidX.AppCompat.Widget;
using Microsoft.Maui.Handlers;
using Android.Text;
using Android.Widget;

namespace FenvoVex;

/// <summary>
/// Declared static so that the registration methods below can be extension methods on
/// MauiAppBuilder, since C# only allows extension methods in a non-generic static class.
/// </summary>
public static class MauiProgram
{	
    /// <summary>
    /// Nothing can be added to builder.Services once Build has run, so every registration and
    /// handler mapping has to happen in this method before the final return.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiCommunityToolkitCore()
            .ConfigureSyncfusionCore()
            .UseFFImageLoading()
            .ConfigureEffects(effects =>
            {
                // Each Add pairs a cross-platform routing effect with its platform implementation,
                // so attaching SafeAreaPaddingEffect to an element in shared code creates
                // SafeAreaPaddingPlatformEffect on the device.
                effects.Add<SafeAreaPaddingEffect, SafeAreaPaddingPlatformEffect>();
                effects.Add<SafeAreaPaddingBottomEffect, SafeAreaPaddingBottomPlatformEffect>();
            });

        // These static initializers do not touch the builder, but they run before Build, so
        // culture, cache, analytics and license are already set when the first page or view model
        // is constructed.
        InitializeLocale();
        InitializeAvacache();
        InitializeAppCenter();
        InitializeSyncfusion();
        AllowMultiLineTruncation();

        // Both registration methods return the same builder they receive, which is what allows
        // them to be chained here.
        builder.RegisterAppServices()
            .RegisterViewsAndViewModels();
        // Adds the debug logging provider, so ILogger output from resolved services appears in the
        // debugger output.
        builder.Logging.AddDebug();

        return builder.Build();
    }

    
    /// <summary>
    /// Reads the device culture and assigns it to the resource class so string lookups return that
    /// language; because this runs only from CreateMauiApp, a change of device language takes
    /// effect on the next app start.
    /// </summary>
    private static void InitializeLocale()
    {
        CultureInfo platformCulture = Localize.GetCurrentCultureInfo();
        LanguageResources.Culture = platformCulture;
        Localize.SetLocale(platformCulture);
    }

    /// <summary>
    /// Registrations.Start gives Akavache the application name it uses for its cache storage and is
    /// called before EnsureInitialized so the caches are set up under that name.
    /// </summary>
    private static void InitializeAvacache()
    {
        Registrations.Start("FenvoVex");
        BlobCache.EnsureInitialized();
        // With the kind forced to Unspecified, DateTime values read back from the cache are
        // returned with kind Unspecified rather than being converted to UTC or local time.
        BlobCache.ForcedDateTimeKind = DateTimeKind.Unspecified;
    }

    private static void InitializeAppCenter()
    {
        // The first argument is the App Center app secret, taken from the downstream API
        // configuration, so changing that configuration changes which App Center app receives
        // analytics and crash reports.
        AppCenter.Start(PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.AppCenterConfig,
                       typeof(Analytics), typeof(Crashes));
    }

    private static void InitializeSyncfusion()
    {
        // Registers the license with Syncfusion before Build, so Syncfusion controls on the first
        // page find a registered license.
        SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
    }
     
    /// <summary>
    /// Extends the default Label handler so MaxLines is honoured together with tail truncation; the
    /// cast to TextView means these mappings work on the Android platform view.
    /// </summary>
    private static void AllowMultiLineTruncation()
    {
        // Provide the ability to use multiple lines in labels that are truncated at the end
        LabelHandler.Mapper.AppendToMapping("LineBreakMode", (handler, label) =>
        {
            var nativeLabel = (TextView)handler.PlatformView;

            // AppendToMapping runs after MAUI's own mapping, so Ellipsize already reflects the
            // label's LineBreakMode. Example: LineBreakMode TailTruncation with MaxLines 3 gives
            // Ellipsize End, and SetMaxLines(3) lets the text wrap over up to three lines before
            // ending in an ellipsis; MaxLines -1, the default, leaves the native line count
            // untouched.
            if (label is Label mauiLabel && mauiLabel.MaxLines != -1 && nativeLabel.Ellipsize == TextUtils.TruncateAt.End)
            {
                nativeLabel.SetMaxLines(mauiLabel.MaxLines);
            }
        });

        // The same check is attached to MaxLines because the two properties can be set or changed
        // in either order; whichever mapping runs last re-applies the line limit, so a MaxLines
        // change after the LineBreakMode is set is not lost.
        LabelHandler.Mapper.AppendToMapping("MaxLines", (handler, label) =>
        {
            var nativeLabel = (TextView)handler.PlatformView;

            if (label is Label mauiLabel && mauiLabel.MaxLines != -1 && nativeLabel.Ellipsize == TextUtils.TruncateAt.End)
            {
                nativeLabel.SetMaxLines(mauiLabel.MaxLines);
            }
        });
    }  

    /// <summary>
    /// Registers app-wide services: transient registrations such as IClient give each consumer a
    /// new instance, while singletons are shared for the app's lifetime.
    /// </summary>
    public static MauiAppBuilder RegisterAppServices(this MauiAppBuilder mauiAppBuilder)
    {
        mauiAppBuilder.Services.AddTransient<IClient, Client>();
        mauiAppBuilder.Services.AddTransient<IGuestClient, GuestClient>();
        mauiAppBuilder.Services.AddSingleton<IPopupService, PopupService>();
        // Passing an already constructed object means these two singletons are created here during
        // startup rather than on first request, and the container hands out that same instance
        // every time.
        mauiAppBuilder.Services.AddSingleton(new DialogMessages());
        mauiAppBuilder.Services.AddSingleton(new BleService());
        // As singletons, any state these services hold is shared by every page and view model that
        // receives them.
        mauiAppBuilder.Services.AddSingleton<INavigationService, NavigationService>();
        mauiAppBuilder.Services.AddSingleton<IAPIService, APIService>();
        mauiAppBuilder.Services.AddSingleton<IFeatureTogglesService, FeatureTogglesService>();
        return mauiAppBuilder;
    }
       
    /// <summary>
    /// Registers each page with its view model as transient, so every navigation builds a fresh
    /// page and view model pair. AddTransientWithShellRoute also registers the string as a Shell
    /// route, letting navigation by that name resolve the page and its view model from the
    /// container; the string must match the route used when navigating.
    /// </summary>
    public static MauiAppBuilder RegisterViewsAndViewModels(this MauiAppBuilder mauiAppBuilder)
    {   
        // LoadingPage gets no route, so it can only be obtained by resolving it from the
        // container.
        mauiAppBuilder.Services.AddTransient<LoadingPage, LoadingPageViewModel>();
        
        
        // The flag comes from the same downstream API configuration that App Center uses. When it
        // is true the update, login and main pages are also reachable as Shell routes by name;
        // when it is false they are only container registrations and these route names are not
        // registered here.
        if (PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.UseNavWorkaround)
        {
            mauiAppBuilder.Services.AddTransientWithShellRoute<UpdateAppPage, UpdateAppPageViewModel>("UpdateAppPage");
            mauiAppBuilder.Services.AddTransientWithShellRoute<LoginSignup, LoginSignupViewModel>("LoginSignup");

            mauiAppBuilder.Services.AddTransientWithShellRoute<MainPage, MainPageViewModel>("MainPage");

            mauiAppBuilder.Services.AddTransientWithShellRoute<MainPageService, MainPageViewModel>("MainPageService");
        }
        else
        {
            mauiAppBuilder.Services.AddTransient<UpdateAppPage, UpdateAppPageViewModel>();
            mauiAppBuilder.Services.AddTransient<LoginSignup, LoginSignupViewModel>();
            mauiAppBuilder.Services.AddTransient<MainPage, MainPageViewModel>();
            mauiAppBuilder.Services.AddTransient<MainPageService, MainPageViewModel>();
        }
        
        // From here on every page is route-registered whatever the flag says, so adding a new page
        // means one line here with its view model and a route name not already used.
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddZoneAppliance, AddZoneApplianceViewModel>("AddZoneAppliance");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddZone, AddZoneViewModel>("AddZone");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddZoneSuccess, AddZoneSuccessViewModel>("AddZoneSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddApplianceVerifyPage, AddApplianceVerifyPageViewModel>("AddApplianceVerifyPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddApplianceName, AddApplianceNameViewModel>("AddApplianceName");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddApplianceSuccess, AddApplianceSuccessViewModel>("AddApplianceSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddHubVerifyPage, AddHubVerifyPageViewModel>("AddHubVerifyPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ServiceControlHubVerifyPage, ServiceControlHubVerifyPageViewModel>("ServiceControlHubVerifyPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ScanQRCodePage, ScanQrCodePageViewModel>("ScanQRCodePage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddHubSelectConnection, AddHubSelectConnectionViewModel>("AddHubSelectConnection");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddHubLanPage, AddHubLanPageViewModel>("AddHubLanPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddHubTakeOwnership, AddHubTakeOwnershipViewModel>("AddHubTakeOwnership");
        mauiAppBuilder.Services.AddTransientWithShellRoute<InfoCardPage, InfoCardPageViewModel>("InfoCardPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<InfoPage, InfoPageViewModel>("InfoPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<HelpPage, HelpPageViewModel>("HelpPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<TempUnitSelectionPage, TempUnitSelectionPageViewModel>("TempUnitSelectionPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddHubName, AddHubNameViewModel>("AddHubName");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddHubSuccess, AddHubSuccessViewModel>("AddHubSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddEditHubBLE, AddEditHubBLEViewModel>("AddEditHubBLE");
        mauiAppBuilder.Services.AddTransientWithShellRoute<WifiList, WifiListViewModel>("WifiList");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddHubAdvanced, AddHubAdvancedViewModel>("AddHubAdvanced");
        mauiAppBuilder.Services.AddTransientWithShellRoute<EditHubNetwork, EditHubNetworkViewModel>("EditHubNetwork");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddUserToHub, AddUserToHubViewModel>("AddUserToHub");
        mauiAppBuilder.Services.AddTransientWithShellRoute<HubSettingsPage, HubSettingsPageViewModel>("HubSettingsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<HubDetailsPage, HubDetailsPageViewModel>("HubDetailsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<RenameHubPage, RenameHubPageViewModel>("RenameHubPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ZoneOverviewPage, ZoneOverviewPageViewModel>("ZoneOverviewPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ApplianceSettingsPage, ApplianceSettingsPageViewModel>("ApplianceSettingsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ZoneSettingsPage, ZoneSettingsPageViewModel>("ZoneSettingsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<SelectManualTemperature, SelectManualTemperatureViewModel>("SelectManualTemperature");
        mauiAppBuilder.Services.AddTransientWithShellRoute<SelectAwayModeSettings, SelectAwayModeSettingsViewModel>("SelectAwayModeSettings");                      
        mauiAppBuilder.Services.AddTransientWithShellRoute<SelectZone, SelectZoneViewModel>("SelectZone");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ProfilesPage, ProfilesPageViewModel>("ProfilesPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<MoveApplianceSuccess, MoveApplianceSuccessViewModel>("MoveApplianceSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ApplianceOverviewPage, ApplianceOverviewPageViewModel>("ApplianceOverviewPage");                        
        mauiAppBuilder.Services.AddTransientWithShellRoute<DeleteSuccess, DeleteSuccessViewModel>("DeleteSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<RenameAppliance, RenameApplianceViewModel>("RenameAppliance");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ChangeSetbackTemperature, ChangeSetbackTemperatureViewModel>("ChangeSetbackTemperature");
        mauiAppBuilder.Services.AddTransientWithShellRoute<SelectBoostModeSettings, SelectBoostModeSettingsViewModel>("SelectBoostModeSettings");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ServiceMode, ServiceModeViewModel>("ServiceMode");
        mauiAppBuilder.Services.AddTransientWithShellRoute<HotWaterSettingsPage, HotWaterSettingsPageViewModel>("HotWaterSettingsPage");        
        mauiAppBuilder.Services.AddTransientWithShellRoute<ScheduleSettingsPage, ScheduleSettingsPageViewModel>("ScheduleSettingsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<HotWaterOverviewPage, HotWaterOverviewPageViewModel>("HotWaterOverviewPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<SelectHolidayModeSettings, SelectHolidayModeSettingsViewModel>("SelectHolidayModeSettings");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ChangeHWTemperatureSettings, ChangeHWTemperatureSettingsViewModel>("ChangeHWTemperatureSettings");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ScheduleDetailsPage, ScheduleDetailsPageViewModel>("ScheduleDetailsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<EditScheduleSuccess, EditScheduleSuccessViewModel>("EditScheduleSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<CopyScheduleSuccess, CopyScheduleSuccessViewModel>("CopyScheduleSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<SelectAppliance, SelectApplianceViewModel>("SelectAppliance");
        mauiAppBuilder.Services.AddTransientWithShellRoute<TransferOwnershipPage, TransferOwnershipPageViewModel>("TransferOwnershipPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<TransferOwnershipSuccess, TransferOwnershipSuccessViewModel>("TransferOwnershipSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ServiceReleaseHub, ServiceReleaseHubViewModel>("ServiceReleaseHub");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ServiceReleaseHubSuccess, ServiceReleaseHubSuccessViewModel>("ServiceReleaseHubSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ServiceTestHub, ServiceTestHubViewModel>("ServiceTestHub");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ServiceTestDetail, ServiceTestDetailViewModel>("ServiceTestDetail");
        mauiAppBuilder.Services.AddTransientWithShellRoute<PrivacyTerms, PrivacyTermsViewModel>("PrivacyTerms");
        mauiAppBuilder.Services.AddTransientWithShellRoute<HeatPumpHwcOverviewPage, HeatPumpHwcOverviewPageViewModel>("HeatPumpHwcOverviewPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<HeatPumpHwcSettingsPage, HeatPumpHwcSettingsPageViewModel>("HeatPumpHwcSettingsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<HeatPumpHwcHygieneSettings, HeatPumpHwcHygieneSettingsViewModel>("HeatPumpHwcHygieneSettings");
        mauiAppBuilder.Services.AddTransientWithShellRoute<EditProfilePage, EditProfilePageViewModel>("EditProfilePage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<HeatPumpHwcSchedule, HeatPumpHwcScheduleViewModel>("HeatPumpHwcSchedule");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ReplaceHubPage, ReplaceHubPageViewModel>("ReplaceHubPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ReplaceHubSuccess, ReplaceHubSuccessViewModel>("ReplaceHubSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ApplyProfileToPage, ApplyProfileToPageViewModel>("ApplyProfileToPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ApplyProfileSuccess, ApplyProfileSuccessViewModel>("ApplyProfileSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ProfileDetailsPage, ProfileDetailsPageViewModel>("ProfileDetailsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<EditProfileSuccess, EditProfileSuccessViewModel>("EditProfileSuccess");
        mauiAppBuilder.Services.AddTransientWithShellRoute<SelectProfilePage, SelectProfilePageViewModel>("SelectProfilePage");

        mauiAppBuilder.Services.AddTransientWithShellRoute<PartnersPage, PartnersPageViewModel>("PartnersPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ApplianceDetailsPage, ApplianceDetailsPageViewModel>("ApplianceDetailsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<PartnersDetailPage, PartnersDetailPageViewModel>("PartnersDetailPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddEditSchedulePeriod, AddEditSchedulePeriodViewModel>("AddEditSchedulePeriod");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddEditProfilePeriod, AddEditProfilePeriodViewModel>("AddEditProfilePeriod");
        mauiAppBuilder.Services.AddTransientWithShellRoute<UsersPage, UsersPageViewModel>("UsersPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<TsiEnergyUsageReportPage , TsiEnergyUsageReportPageViewModel>("TsiEnergyUsageReportPage");

        mauiAppBuilder.Services.AddTransientWithShellRoute<AddEditSchedulePeriodHpHwc, AddEditSchedulePeriodHpHwcViewModel>("AddEditSchedulePeriodHpHwc");
        
        // Returns the same builder so CreateMauiApp can keep configuring it after this call.
        return mauiAppBuilder;
    }
}
