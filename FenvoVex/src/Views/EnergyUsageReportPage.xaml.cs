/*
 * Hides the navigation bar, sends the hardware back button to the bound view model's back command,
 * and on navigation hands that view model a callback that resets the chart and scroll position.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnergyUsageReportPage : ContentPage, INavigationAware
    {
		public EnergyUsageReportPage()
        {
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);  
        }

        protected override bool OnBackButtonPressed()
        {
            var vm = BindingContext as ViewModels.EnergyUsageReportPageViewModel;
            if (vm != null)
            {
                vm.BackCommand.Execute(null);
            }
            // Returning true consumes the back press even when no view model is bound, so the page
            // never pops by itself.
            return true;
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
            var vm = BindingContext as ViewModels.EnergyUsageReportPageViewModel;
            if (vm != null)
            {
                // The callback is set only if the binding context is already this view model type;
                // otherwise ResetChartAction keeps its previous value.
                vm.ResetChartAction = ExecuteResetChartAction;
            }
        }

        private void ExecuteResetChartAction()
        {
            try
            {
                tooltip.Hide(true);
                zoomPan.Reset();
                // The scroll is started without being awaited, so the method returns before
                // scrolling finishes.
                scrollview.ScrollToAsync(0, 0, false);
            }
            catch (Exception ex)
            {
                Common.Utils.Logger.LogException(ex, nameof(ExecuteResetChartAction), typeof(EnergyUsageReportPage).ToString(), "");
            }
        }
    }
}
