/*
 * Offers a list of context items and hands back whichever one is tapped. A tapped item's command
 * parameter goes back as a string under "contextItemSelected". Cancel goes back with no
 * parameters, so the opening page receives the key only when the user makes a choice.
 */
using System;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Utils;
using FenvoVex.Resx;
using Prism.Navigation;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class DialogWifiContextViewModel : BaseViewModel
    {
        public ICommand ContextItemTappedCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public DialogWifiContextViewModel(INavigationService navigationService) : base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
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
                    // The parameter passes through ToString, so a numeric or enum parameter
                    // arrives as its text form.
                    var navParams = new NavigationParameters
                    {
                        { "contextItemSelected", obj.ToString() }
                    };
                    await NavigationService.GoBackAsync(navParams);
                }
                finally
                {
                    // With no catch block, an exception still resets CanNavigate before it leaves
                    // the handler.
                    CanNavigate = true;
                }
            }
        }

        async void ExecuteCancelCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    // Reset in finally, as in the tap handler, so a failed navigation does not
                    // leave both commands ignored.
                    CanNavigate = true;
                }
            }
        }
    }
}
