using FenvoVex.Common.Util;
using FenvoVex.ViewModels;
using Syncfusion.Maui.PullToRefresh;

namespace FenvoVex.Views;

/// <summary>
/// Page to select an Preset.
/// </summary>
public partial class SelectProfilePage : BaseContentPage
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectProfilePage"/> class.
    /// </summary>
    /// <param name="vm">The ViewModel.</param>
    public SelectProfilePage(SelectProfilePageViewModel vm)
    {
        this.InitializeComponent();

        // Set after InitializeComponent so the compiled XAML bindings resolve against this
        // ViewModel.
        this.BindingContext = vm;

        // Hook up the event handler for the pull event
        this.pullToRefresh.Refreshing += this.PullToRefresh_Refreshing;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// async void because it is an event handler; any exception escaping it could not be observed
    /// by a caller, so everything is caught and logged here.
    /// </summary>
    private async void PullToRefresh_Refreshing(object? sender, EventArgs e)
    {
        try
        {
            // Get the ViewModel
            var viewmodel = this.BindingContext;

            var vm = viewmodel as SelectProfilePageViewModel;

            if (vm is not null)
            {
                this.pullToRefresh.IsRefreshing = true;

                // The spinner is cleared only after a successful reload; if the call throws, the
                // catch below logs it and IsRefreshing stays true.
                await vm.GetProfilesFromServerAndUpdateDisplay();

                this.pullToRefresh.IsRefreshing = false;
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }

    #endregion
}
