/*
 * Lets the user pick an energy-usage report range and returns it to the opening page under
 * "energyUsageRangeSelectedManually".
 */
using System;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using Prism.Navigation;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class EnergyUsageReportContextViewModel : BaseViewModel
    {
        public ICommand ContextItemTappedCommand { get; set; }

        public EnergyUsageReportContextViewModel(INavigationService navigationService) : base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {

        }

        async void ExecuteContextItemTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The tapped item's index is converted and cast straight to
                    // EnergyUsageReportRange, so the parameter "1" gives the enum value 1; C# enum
                    // casts do not check that a member with that value exists.
                    int rangeIndexTapped = Convert.ToInt32(obj);
                    EnergyUsageReportRange rangeSelected = (EnergyUsageReportRange)rangeIndexTapped;

                    var navParams = new NavigationParameters
                    {
                         { "energyUsageRangeSelectedManually", rangeSelected}
                    };
                    await NavigationService.GoBackAsync(navParams);
                }
                finally
                {
                    // Reset in finally so a failed conversion or navigation still leaves the
                    // dialog usable.
                    CanNavigate = true;
                }
            }
        }
    }
}
