/*
 * Returns the timer mode the user taps in a picker dialog. The tapped item's command parameter is
 * converted to an integer, mapped to an EStatusTwo value and sent back under
 * "timerModePickerResult". CanNavigate is cleared for the whole handler, so a second tap during
 * the await finds it false and is ignored.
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
    public class DialogTimerModePickerViewModel : BaseViewModel
    {
        public ICommand ContextItemTappedCommand { get; set; }

        public DialogTimerModePickerViewModel(INavigationService navigationService) : base(navigationService)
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
                    // The parameter may be a number or a numeric string; for example, "1" converts
                    // to 1, which the switch maps to HomeAllDay.
                    int timerModeTapped = Convert.ToInt32(obj);

                    NavigationParameters navParams = null;
                    switch (timerModeTapped)
                    {
                        case 1:
                            navParams = new NavigationParameters
                            {
                                { "timerModePickerResult", EStatusTwo.HomeAllDay }
                            };
                            break;

                        case 2:
                            navParams = new NavigationParameters
                            {
                                { "timerModePickerResult", EStatusTwo.OutAllDay }
                            };
                            break;

                        case 0:
                            navParams = new NavigationParameters
                            {
                                { "timerModePickerResult", EStatusTwo.UserTimer }
                            };
                            break;

                        // Any other number leaves navParams null, and that null is passed to
                        // GoBackAsync.
                        default:
                            break;
                    }

                    await NavigationService.GoBackAsync(navParams);
                }
                finally
                {
                    // Reset in finally so the dialog can navigate again after the conversion or
                    // the navigation throws.
                    CanNavigate = true;
                }
            }
        }
    }
}
