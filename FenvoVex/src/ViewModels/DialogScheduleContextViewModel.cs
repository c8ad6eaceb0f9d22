/*
 * Backs a schedule context menu popup. Tapping an item closes the popup by going back with a
 * scheduleContextResult code for Edit or Copy Schedule To. Cancel goes back with no parameters.
 * Both commands share the base class CanNavigate flag, which is cleared while navigation is
 * awaited and restored in finally, so only one back navigation runs at a time.
 */
namespace FenvoVex.ViewModels
{
    using Common.Constants;
    using Prism.Navigation;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogScheduleContextViewModel : BaseViewModel
    {
        #region - Public Properties -

        /// <summary>
        /// Returns the id of the context item that was tapped
        /// </summary>
        public ICommand ContextItemTappedCommand { get; set; }

        /// <summary>
        /// Closes the popup without applying any action
        /// </summary>
        public ICommand CancelCommand { get; set; }

        #endregion - Public Properties -

        #region - Constructors -

        public DialogScheduleContextViewModel(INavigationService navigationService) : base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
        }

        /// <summary>
        /// The popup needs no input from its opener, so nothing is read here.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        #endregion - Constructors -
        #region - Private Helpers -

        /// <summary>
        /// Turns the tapped menu index into a result code and returns it to the opener.
        /// </summary>
        private async void ExecuteContextItemTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Accepts the index as a boxed number or a numeric string such as "0".
                    int tappedItem = Convert.ToInt32(obj);

                    NavigationParameters parms = null;

                    // Index 0 maps to Edit and 1 to CopyScheduleTo; any other index leaves parms
                    // null, and it is passed to GoBackAsync as it is.
                    switch (tappedItem)
                    {
                        case 0: // Edit
                            parms = new NavigationParameters
                            {
                                {"scheduleContextResult", ScheduleContextResultCodes.Edit }
                            };
                            break;
                        case 1: // Copy Schedule To
                            parms = new NavigationParameters
                            {
                                {"scheduleContextResult", ScheduleContextResultCodes.CopyScheduleTo }
                            };
                            break;
                    }

                    await NavigationService.GoBackAsync(parms);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes back with no parameters, so the opener finds no scheduleContextResult key.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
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
                    CanNavigate = true;
                }
            }
        }

        #endregion - Private Helpers -
    }
}
