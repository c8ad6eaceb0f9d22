/*
 * Backs a popup where the user picks an appliance mode. The opener can ask for a reduced set of
 * choices. The tapped mode number is converted to EApplianceModes and returned to the opener under
 * newModeSelected. The base class CanNavigate flag is cleared during the back navigation and
 * restored afterwards, so a second tap is ignored.
 */
namespace FenvoVex.ViewModels
{
    using Common.Constants;
    using Common.Utils;
    using Prism.Navigation;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogSelectApplianceModeViewModel : BaseViewModel
    {
        #region - Public Properties -

        public ICommand SetApplianceModeCommand { get; set; }

        /// <summary>
        /// Bound by the view to hide some choices; it stays false unless the opener passes
        /// showLimitedOptions as true.
        /// </summary>
        private bool _ShowLimitedOptions;

        public bool ShowLimitedOptions
        {
            get
            {
                return _ShowLimitedOptions;
            }
            set
            {
                SetProperty(ref _ShowLimitedOptions, value);
            }
        }

        #endregion - Public Properties -
        #region - Constructors -

        public DialogSelectApplianceModeViewModel(INavigationService navigationService) : base(navigationService)
        {
            SetApplianceModeCommand = new Command(ExecuteSetApplianceModeCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("showLimitedOptions"))
            {
                ShowLimitedOptions = parameters.GetValue<bool>("showLimitedOptions");
            }
        }

        private async void ExecuteSetApplianceModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The command parameter is the mode number, as a boxed number or numeric
                    // string. It is cast to EApplianceModes without a range check, so, for
                    // example, "2" returns the enum value 2.
                    short applianceModeSelected = Convert.ToInt16(obj);

                    NavigationParameters navParms = new NavigationParameters
                    {
                        {"newModeSelected", (EApplianceModes)applianceModeSelected }
                    };

                    await NavigationService.GoBackAsync(navParms);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSetApplianceModeCommand", typeof(DialogSelectApplianceModeViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        #endregion - Constructors -
    }
}
