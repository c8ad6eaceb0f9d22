using System;

using FenvoVex.Resources.Localization;
using FenvoVex.Services;
using FenvoVex.Services.DeviceServices;
using FenvoVex.Services.Logging;
using FenvoVex.Services.MixPanel;
using FenvoVex.ViewModels;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

using Syncfusion.Maui.ProgressBar;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AddHubVerifyPage : BaseContentPage
{
    /// <summary>
    /// Hides the base ViewModel with the typed view model. The getter returns null if the base
    /// holds some other type.
    /// </summary>
    new AddHubVerifyPageViewModel ViewModel
    {
        get => base.ViewModel as AddHubVerifyPageViewModel;
        set => base.ViewModel = value;
    }

    public AddHubVerifyPage()
	{
        // The view model is assigned before InitializeComponent so XAML bindings resolve against
        // it as soon as they load.
        BindingContext = ViewModel = new AddHubVerifyPageViewModel();
        InitializeComponent();
    }


    [Obsolete]
    protected override void OnAppearing()
    {
        // Restarts the title colour animation every time the page appears.
        lblInstructionsTitle.Animate("Color", ColorAnimation, null, 1800, 600, Easing.Linear);

        // The button sequence runs only when the view model is idle and the manager's current
        // input equals this marker value.
        if (!ViewModel.IsBusy && HubVerificationManager.Instance.CurrentInput == "piFacePi")
        {
            // This is set before the callback runs, so the callback reads true and takes the else
            // branch.
            ViewModel.CodeScanned = true;

            SearchButton.PlayAnimation(() =>
            {
                if(!ViewModel.CodeScanned)
                {
                    SettingsButton.Opacity = 0;
                    SettingsButton.InputTransparent = true;
                    SearchButton.InputTransparent = false;

                    SearchButton.Animate("ShowNextButton", ShowNextButton, null, 16, 800, Easing.SinInOut);
                }
                else
                {
                    SettingsButton.Opacity = 1;
                    SettingsButton.InputTransparent = false;
                    SearchButton.InputTransparent = true;

                    SearchButton.Animate("HideNextButton", HideNextButton, null, 16, 800, Easing.SinOut);
                }
            });
        }

        base.OnAppearing();
    }
}
