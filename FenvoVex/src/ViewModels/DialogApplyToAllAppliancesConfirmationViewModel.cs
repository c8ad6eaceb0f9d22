/*
 * Backs a yes/no dialog asking whether a mode change should apply to all appliances.
 * OnNavigatingTo sets the title from the "mode" parameter and shows a locked-appliances note when
 * asked. ButtonTappedCommand returns the answer to the previous page as the boolean parameter
 * "ApplyToAllAppliances". The base CanNavigate flag is cleared while going back and restored in
 * finally, so repeated taps start only one navigation.
 */
using System;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Resx;
using Prism.Navigation;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class DialogApplyToAllAppliancesConfirmationViewModel : BaseViewModel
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

        public DialogApplyToAllAppliancesConfirmationViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        #region Navigation methods
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // Without a "mode" parameter Title keeps its previous value, which is null on first
            // arrival.
            if (parameters.ContainsKey("mode"))
            {
                var constant = parameters.GetValue<EApplianceModes>("mode");
                // Each listed mode maps to its localized name, with TimerMode showing the
                // schedule-mode text; any other EApplianceModes value shows SwitchMode.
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

            // The note stays hidden, at its default false, unless the caller passes this flag as
            // true.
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
                    // The command parameter must not be null, since it is turned into a string
                    // before the comparison below.
                    var selectedButton = obj.ToString();
                    var parameters = new NavigationParameters();
                    // Only the exact string "Yes" (case-sensitive) yields true; "No", "yes" or any
                    // other parameter yields false. The key starts with a capital A, unlike the
                    // zones dialog's "applyToAllZones", so callers must read it with exactly this
                    // spelling.
                    parameters.Add("ApplyToAllAppliances", selectedButton == "Yes" ? true : false);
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
