/*
 * Code-behind for the users page: the constructor binds the injected view model and hooks
 * pull-to-refresh, whose handler asks the view model to reload users and logs any exception.
 */
using CommunityToolkit.Maui;
using FenvoVex.Common.Util;
using FenvoVex.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Maui.PullToRefresh;

namespace FenvoVex.Views;

public partial class UsersPage : BaseContentPage
    {
        public UsersPage(UsersPageViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
        }

        /// <summary>
        /// Event handlers must be async void, so the try/catch here is what catches and logs errors
        /// from the refresh.
        /// </summary>
        async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // If the binding context is not a UsersPageViewModel, the pull does nothing.
                if (BindingContext is UsersPageViewModel vm)
                {
                    pullToRefresh.IsRefreshing = true;
                    await vm.GetHubUsersFromServerAndUpdateDisplay();
                    pullToRefresh.IsRefreshing = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }

        }
    }
