/*
 * Backs the matching yes/no dialog for applying a mode change to all zones, with the same title
 * and locked-note handling as the appliances dialog. The answer goes back to the previous page as
 * the boolean parameter "applyToAllZones", spelled with a lowercase first letter. CanNavigate is
 * cleared while going back and restored in finally, so repeated taps trigger a single navigation.
 */
using System;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Resx;
using Prism.Navigation;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class DialogApplyToAllZonesConfirmationViewModel : BaseViewModel
    {
        #region Properties
        private string _Title;
        public string Title
        {
            get { return _Title; }
            set
            {
                SetProperty(ref _Title, value);
            }
        }

        private bool _ShowOneOrMoreAppliancesAreLockedNote;
        public bool ShowOneOrMoreAppliancesAreLockedNote
        {
            get { return _ShowOneOrMoreAppliancesAreLockedNote; }
            set
            {
                SetProperty(ref _ShowOneOrMoreAppliancesAreLockedNote, value);
            }
        }
        #endregion

        #region Commands
        public ICommand ButtonTappedCommand { get; set; }
        #endregion

        public DialogApplyToAllZonesConfirmationViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        #region Navigation methods
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // Title is set only when "mode" is passed; otherwise it keeps its earlier value.
            if (parameters.ContainsKey("mode"))
            {
                var constant = parameters.GetValue<EApplianceModes>("mode");
                // Listed modes map to localized names, TimerMode shows the schedule-mode text, and
                // any unlisted value shows SwitchMode.
                switch (constant)
                {
                    case EApplianceModes.Boost:
                        Title = LanguageResources.BoostMode;
                        break;
                    case EApplianceModes.FrostProtect:
                        Title = LanguageResources.FrostProtectMode;
                        break;
                    case EApplianceModes.Manual:
                        Title = LanguageResources.ManualMode;
                        break;
                    case EApplianceModes.Away:
                        Title = LanguageResources.AwayMode;
                        break;
                    case EApplianceModes.TimerMode:
                        Title = LanguageResources.ScheduleMode;
                        break;
                    default:
                        Title = LanguageResources.SwitchMode;
                        break;


                }
            }

            // The appliances-locked note is reused for zones, taking its value straight from this
            // flag; when the flag is absent it stays false.
            if (parameters.ContainsKey("atLeast1ApplianceLocked"))
            {
                ShowOneOrMoreAppliancesAreLockedNote = parameters.GetValue<bool>("atLeast1ApplianceLocked");
            }
        }
        #endregion

        #region private methods
        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (this.CanNavigate)
            {
                this.CanNavigate = false;
                try
                {
                    // Requires a non-null command parameter, since it is converted with ToString()
                    // before the comparison.
                    var selectedButton = obj.ToString();
                    var parameters = new NavigationParameters();
                    // Only the exact string "Yes" gives true; any other button parameter,
                    // including "No", gives false.
                    parameters.Add("applyToAllZones", selectedButton == "Yes" ? true : false);
                    await NavigationService.GoBackAsync(parameters);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

#endregion
    }
}
