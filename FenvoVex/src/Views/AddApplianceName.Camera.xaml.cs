/*
 * Runs the appliance-naming step of registration: it fills four image slots from the camera or
 * photo picker and moves the user on to the camera, zone or completion views. The slot for a new
 * image comes from the stored ImageCount preference, so that value must be set before a capture or
 * pick. OnAppearing restores the name from PayloadCache, consumes a one-shot new-device signal,
 * and replays a stored edit name straight into zone navigation. State passes between pages through
 * Preferences keys and PayloadCache, which NavToZones_Tapped writes and OnAppearing reads back.
 */
using System.Runtime.CompilerServices;
using FenvoVex.Controls;
using FenvoVex.Resx;
using FenvoVex.ViewModels.ApplianceRegistration;
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Media;
using IPlatformRotationService = FenvoVex.Contracts.IPlatformRotationService;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AddApplianceName : BaseContentPage
{
    /// <summary>
    /// Built once in the constructor with the language read from preferences.
    /// </summary>
    LocalNotificationsHandler NotificationsHandler;
    public AddApplianceName()
    {
        // Creates the named XAML elements, such as ApplianceNameEntry and the four images, that
        // the handlers below use.
        InitializeComponent();
        BindingContext = new AddApplianceNameViewModel(Navigation);
        // Neither background task is awaited, so the constructor returns at once and any exception
        // they throw is not observed here.
        Task.Run(async () => await HomePageViewModel.GetSetAllWarningDetails());
        Task.Run(GetUserDirectory);
        // Falls back to Constants.DefaultLanguage when no language preference is stored.
        NotificationsHandler = new LocalNotificationsHandler(GetAppropriateLanguage());
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // NavToZones_Tapped writes this payload, so coming back to the page shows the name entered
        // last.
        if (PayloadCache.CachedApplianceRegistrationPayload is not null)
        {
            ApplianceNameFromViewModel = PayloadCache.CachedApplianceRegistrationPayload.ManufacturerReference;
            this.SafeBindingContext<AddApplianceNameViewModel>(x => x.ApplianceNameFromViewModel = ApplianceNameFromViewModel);
        }
        // NewDeviceID works as a one-shot signal: it is read, removed before the push so the next
        // appearance does not push the completion view again, and then handed to
        // AddApplianceCompleteView.
        if(!string.IsNullOrEmpty(Preferences.Get(PreferenceConstants.NewDeviceID, string.Empty)))
        {
            var newDeviceID = Preferences.Get(PreferenceConstants.NewDeviceID, string.Empty);
            Preferences.Remove(PreferenceConstants.NewDeviceID);
            this.SafeBindingContext<AddApplianceNameViewModel>(x => x.CompleteRegistrationPhase = true);
            Navigation.PushAsync(new AddApplianceCompleteView(
                this.SafeBindingContext<AddApplianceNameViewModel>(x => (AddApplianceNameViewModel)x),
                newDeviceID, true));
        }
        // In the logged-in edit case the stored name goes into the entry and the page moves on to
        // zones as if it had been tapped. The name is then cleared so this happens only once.
        if (Preferences.Get(PreferenceConstants.AzureADLoggedIn, false))
        {
            var editApplianceName = Preferences.Get(PreferenceConstants.EditApplianceName, string.Empty);
            if (!string.IsNullOrEmpty(editApplianceName))
            {
                ApplianceNameEntry.Text = editApplianceName;
                // Passes the entry as sender because NavToZones_Tapped casts its sender to Entry.
                NavToZones_Tapped(ApplianceNameEntry, EventArgs.Empty);
                Preferences.Set(PreferenceConstants.EditApplianceName, string.Empty);
            }
        }

        // Cleared on every appearance, whichever branches ran above.
        Preferences.Set(PreferenceConstants.EditApplianceDeviceId, string.Empty);
    }

    protected override bool AllowUnauthorized => true;
    protected override bool LoadNonRevoked => false;
    private string GetAppropriateLanguage() => 
        Preferences.Get(PreferenceConstants.Language, Constants.DefaultLanguage);

    private string ApplianceNameFromViewModel;
    private Stream frontUnitimageStream;
    private Stream ratingPlateImageStream;
    private Stream additionalImageStream;
    private Stream serialTagImageStream;
    private string  timeStamp;

    /// <summary>
    /// A new template is built on each read. The style is looked up in the page resources first and
    /// then in the application resources, and the label keeps its default style if neither has it.
    /// </summary>
    private DataTemplate AddNewZoneLabelTemplate => new DataTemplate(() =>
    {
        var label = new StaticLabel
        {
            FontAutoScalingEnabled = false,
            Text = LanguageResources.AddANewZoneUppercase
        };
        if (Resources.TryGetValue("roundedSolidButtonLabel", out var style)
            || (Application.Current?.Resources.TryGetValue("roundedSolidButtonLabel", out style) ?? false))
        {
            label.Style = (Style)style;
        }
        AutomationProperties.SetExcludedWithChildren(label, true);
        return label;
    });

    private async void OpenCamera_Tapped(VisualElement sender, EventArgs e)
    {
        PageCompleted = true;
        HasCameraChanged = true;
        Preferences.Set(PreferenceConstants.OpenCameraFromNavigationBar, "True");
        await Navigation.PushAsync(new CameraPage());
    }

    private async void UploadImageTapped(object sender, EventArgs e)
    {
        // Null means the capture was cancelled, and nothing on the page changes.
        var result = await MediaPicker.CapturePhotoAsync();
        if (result == null)
        {
            return;

        }

        var stream = await result.OpenReadAsync();
        // The preference value picks the slot. A value that matches no ImageType case changes no
        // image but still sets PageCompleted and the timestamp.
        switch (Preferences.Get(Constants.ImageCount, 0))
        {
            case (int)ImageType.FrontUnit:
                // The source lambda returns the same stream instance that the field keeps.
                FrontUnitImage.Source = ImageSource.FromStream(() => stream);
                frontUnitimageStream = stream;
                FrontUnitImage.Aspect = Aspect.AspectFill;
                PicturesUploadedCount++;
                break;
            case (int)ImageType.RatingPlate:
                RatingPlateImage.Source = ImageSource.FromStream(() => stream);
                ratingPlateImageStream = stream;
                RatingPlateImage.Aspect = Aspect.AspectFill;
                RatingPlatePicturesUploadedCount = 1;
                break;
            case (int)ImageType.SerialTag:
                SerialTagImage.Source = ImageSource.FromStream(() => stream);
                serialTagImageStream = stream;
                SerialTagImage.Aspect = Aspect.AspectFill;
                PicturesUploadedCount = 2;
                break;
            case (int)ImageType.AdditionalInformationPlate:
                AdditionalInfoImage.Source = ImageSource.FromStream(() => stream);
                additionalImageStream = stream;
                AdditionalInfoImage.Aspect = Aspect.AspectFill;
                PicturesUploadedCount = 3;
                break;
            default:
                break;
        }
        PageCompleted = true;
        // After the copy the source stream is rewound, so later reads of the same instance start
        // from the beginning.
        var ms = new MemoryStream();
        stream.CopyTo(ms);
        stream.Position = 0;
        // Formatted with the current culture's default DateTimeOffset format.
        timeStamp = DateTimeOffset.Now.ToString();
    }
    
    private async void PickPhotoButton_OnClicked(object sender, EventArgs e)
    {
        // Mirrors UploadImageTapped but picks from the gallery, and it also sets HasCameraChanged.
        var photo = await MediaPicker.PickPhotoAsync();
        if (photo != null)
        {
            var stream = await photo.OpenReadAsync();
            switch (Preferences.Get(Constants.ImageCount, 0))
            {
                case (int)ImageType.FrontUnit:
                    FrontUnitImage.Source = ImageSource.FromStream(() => stream);
                    frontUnitimageStream = stream;
                    FrontUnitImage.Aspect = Aspect.AspectFill;
                    PicturesUploadedCount++;
                    break;
                case (int)ImageType.RatingPlate:
                    RatingPlateImage.Source = ImageSource.FromStream(() => stream);
                    ratingPlateImageStream = stream;
                    RatingPlateImage.Aspect = Aspect.AspectFill;
                    PicturesUploadedCount = 1;
                    break;
                case (int)ImageType.SerialTag:
                    SerialTagImage.Source = ImageSource.FromStream(() => stream);
                    serialTagImageStream = stream;
                    SerialTagImage.Aspect = Aspect.AspectFill;
                    PicturesUploadedCount = 2;
                    break;
                case (int)ImageType.AdditionalInformationPlate:
                    AdditionalInfoImage.Source = ImageSource.FromStream(() => stream);
                    additionalImageStream = stream;
                    AdditionalInfoImage.Aspect = Aspect.AspectFill;
                    PicturesUploadedCount = 3;
                    break;
                default:
                    break;
            }
            PageCompleted = true;
            HasCameraChanged = true;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            stream.Position = 0;
            timeStamp = DateTimeOffset.Now.ToString();
        }
    }

    private async void OpenCameraTapped(object sender, EventArgs e)
    {
        PageCompleted = true;
        Preferences.Set(PreferenceConstants.OpenCameraFromNavigationBar, "True");
        Preferences.Set(PreferenceConstants.IsFromApplicanceName, true);
        // A compact 12-digit stamp in yyMMddhhmmss form, unlike the culture format used after
        // picking or capturing.
        timeStamp = DateTime.Now.ToString("yyMMddhhmmss");
        await Navigation.PushAsync(new CameraPage());
    }
    
    
    /// <summary>
    /// Resets the entry, image streams, previews and count, then chooses the next state from two
    /// stored flags. Both false: logged-in and support-code are set true, registration false, and
    /// the view model becomes AddUnitView. Registration true and support code false: both blocks
    /// run, so logged-in ends false. Registration false and support code true: neither block runs
    /// and the binding context stays as it was.
    /// </summary>
    public void OnOffInformation_OnClicked(object sender, EventArgs e)
    {
        PageCompleted = false;
        frontUnitimageStream = null;
        ApplianceNameEntry.Text = string.Empty;
        ratingPlateImageStream = null;
        FrontUnitImage.Source = "defaultimage.png";
        RatingPlateImage.Source = "defaultimage.png";
        SerialTagImage.Source = "defaultimage.png";
        AdditionalInfoImage.Source = "defaultimage.png";
        PicturesUploadedCount = 0;
        bool applianceRegistrationActive = false;
        bool applianceRegistration = Preferences.Get(ApplianceRegistrationConstants.StatusReportRegistration, applianceRegistrationActive);
        bool supportCodeRegistration = Preferences.Get(ApplianceRegistrationConstants.StatusReportSupportCode, applianceRegistrationActive);

        // This condition reduces to !supportCodeRegistration.
        if ((applianceRegistration && !supportCodeRegistration) || (!applianceRegistration && !supportCodeRegistration))
        {
            Preferences.Set(PreferenceConstants.AzureADLoggedIn, true);
            Preferences.Set(ApplianceRegistrationConstants.StatusReportSupportCode, true);
            Preferences.Set(ApplianceRegistrationConstants.StatusReportRegistration, false);
            BindingContext = new AddUnitView(Navigation);
        }
        // Tests the value read before the first block rewrote the preferences.
        if (applianceRegistration)
        {
            Preferences.Set(ApplianceRegistrationConstants.StatusReportRegistration, false);
            Preferences.Set(PreferenceConstants.AzureADLoggedIn, false);
            BindingContext = new AddUnitView(Navigation);
        }
    }

    public void NavToZones_Tapped(object sender, EventArgs e)
    {
        // With the empty default, the staging check below is false.
        var url = Preferences.Get(PreferenceConstants.AzureADBaseURL, string.Empty);
        // Reuses the cached payload when there is one, otherwise starts a new one. The sender must
        // be an Entry, or the cast throws InvalidCastException.
        var payload = PayloadCache.CachedApplianceRegistrationPayload ??
                      new ApplianceRegistrationPayload { ManufacturerReference = string.Empty };
        payload.ManufacturerReference = ((Entry)sender).Text;

        PayloadCache.CachedApplianceRegistrationPayload = payload;
        // vm is null when BindingContext is no longer an AddApplianceNameViewModel, for example
        // after OnOffInformation_OnClicked replaces it.
        var vm = BindingContext as AddApplianceNameViewModel;
        // Case-insensitive check. Only base URLs containing staging reset the skip flag to false,
        // and other URLs leave it unchanged.
        if (url.Contains("staging", StringComparison.CurrentCultureIgnoreCase))
        {
            Preferences.Set(PreferenceConstants.SkipSixPointControls, false);
        }
        // The push is not awaited, so this handler returns before the navigation completes.
        Navigation.PushAsync(new AddApplianceZonesView(vm));
    }

}
