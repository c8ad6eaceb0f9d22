/*
 * Backs a confirmation dialog for resetting one day's schedule. The day arrives as a short under
 * "selectedDay", is mapped to a localized weekday name and is formatted into the question. The
 * tapped button's parameter is parsed as a boolean and returned under "resetDaySchedule" together
 * with the day. CanNavigate blocks repeat taps during navigation.
 */
namespace FenvoVex.ViewModels
{
    using FenvoVex.Common.Constants;
    using FenvoVex.Resx;
    using Prism.Navigation;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogMessageResetDayScheduleViewModel : BaseViewModel
    {
        string _MessageText;
        public ICommand ButtonTappedCommand { get; set; }

        public string MessageText
        {
            get => _MessageText;
            set => SetProperty(ref _MessageText, value);
        }

        /// <summary>
        /// This holds the day number read from navigation. It is stored as an int, so it goes back
        /// under "selectedDay" as an int rather than as the short that came in.
        /// </summary>
        int _Day { get; set; }

        public DialogMessageResetDayScheduleViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("selectedDay"))
            {
                _Day = parameters.GetValue<short>("selectedDay");
                string day = string.Empty;

                // Numbering runs from 0 for Sunday through 6 for Saturday. Any other value leaves
                // the name empty, so the message is formatted with a blank day.
                switch (_Day)
                {
                    case 1:
                        day = LanguageResources.Monday;
                        break;
                    case 2:
                        day = LanguageResources.Tuesday;
                        break;
                    case 3:
                        day = LanguageResources.Wednesday;
                        break;
                    case 4:
                        day = LanguageResources.Thursday;
                        break;
                    case 5:
                        day = LanguageResources.Friday;
                        break;
                    case 6:
                        day = LanguageResources.Saturday;
                        break;
                    case 0:
                        day = LanguageResources.Sunday;
                        break;
                }

                MessageText = string.Format(LanguageResources.AreYourSureYouWantToResetTheDaySchedule, day);
            }
        }

        async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    bool result = false;
                    // TryParse accepts "True" in any letter case as true. Any other text leaves
                    // result false, so a parameter of "Cancel" returns false.
                    bool.TryParse(obj.ToString(), out result);
                    var navigationParams = new NavigationParameters();
                    navigationParams.Add("resetDaySchedule", result);
                    // The day is echoed back so the caller knows which day the answer applies to.
                    navigationParams.Add("selectedDay", _Day);
                    await NavigationService.GoBackAsync(navigationParams);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
