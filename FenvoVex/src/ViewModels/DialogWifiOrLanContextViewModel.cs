/*
 * Presents context choices and returns the tapped one to the opening page as text. The tap handler
 * sends the command parameter's string under "contextItemSelected". Cancel goes back empty-handed,
 * so the caller receives the key only when the user makes a selection.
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
    public class DialogWifiOrLanContextViewModel : BaseViewModel
    {
        public ICommand ContextItemTappedCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public DialogWifiOrLanContextViewModel(INavigationService navigationService) : base(navigationService)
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
                    // ToString turns whatever the item binds as its parameter into text; for
                    // example, an integer 2 arrives as "2".
                    var navParams = new NavigationParameters
                    {
                        { "contextItemSelected", obj.ToString() }
                    };
                    await NavigationService.GoBackAsync(navParams);
                }
                finally
                {
                    // No exception is caught here, but finally still resets CanNavigate as the
                    // exception leaves the handler.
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
                    // Reset in finally so a failed back-navigation leaves both commands usable.
                    CanNavigate = true;
                }
            }
        }
    }
}
