/*
 * Page code-behind that binds the profiles view model and, on a pull-to-refresh gesture, has it
 * reload profiles from the server while the refresh indicator shows.
 */
using System;
using FenvoVex.Common.Util;
using FenvoVex.Controls;
using FenvoVex.Resx;
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.PullToRefresh;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProfilesPage : BaseContentPage
{
    public ProfilesPage(ProfilesPageViewModel vm)
    {
        InitializeComponent();

        BindingContext = vm;
        // The handler reads the view model back from BindingContext rather than keeping the
        // constructor argument.
        pullToRefresh.Refreshing += PullToRefresh_Refreshing;
    }

    private async void PullToRefresh_Refreshing(object sender, EventArgs e)
    {
        try
        {
            if (BindingContext is ProfilesPageViewModel vm)
            {
                pullToRefresh.IsRefreshing = true;
                await vm.GetProfilesFromServerAndUpdateDisplay();
                pullToRefresh.IsRefreshing = false;
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged here because an async void handler has no caller to receive
            // them.
            Logger.LogException(ex, this);
        }
    }
}
