/*
 * Backs a date-picker dialog that hands a chosen date back to the opening page. The view binds
 * PickerDate, which is read only when OK is tapped. OK converts it to a DateTime, stores it in
 * SelectedDate and returns it under "pickerSelectedDate", while Cancel returns with no parameters.
 * Both commands clear CanNavigate until their navigation finishes and restore it in finally, so
 * extra taps in the meantime do nothing.
 */
namespace FenvoVex.ViewModels
{
    using FenvoVex.Common.Utils;
    using FenvoVex.Interfaces;
    using Prism.Navigation;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

  public  class DialogDatePickerViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;

        bool _StartFromTomorrow;
        public ICommand CancelCommand { get; set; }
        public ICommand OKCommand { get; set; }
        public bool StartFromTomorrow
        {
            get => _StartFromTomorrow;
            set => SetProperty(ref _StartFromTomorrow, value);
        }
        /// <summary>
        /// The date is typed as object so it can hold whatever the bound picker supplies; it is
        /// interpreted only in ExecuteOKCommand.
        /// </summary>
        object _PickerDate;
        public object PickerDate
        {
            get => _PickerDate;
            set => SetProperty(ref _PickerDate, value);
        }
        private DateTime _SelectedDate;
        public DateTime SelectedDate
        {
            get => _SelectedDate;
            set => SetProperty(ref _SelectedDate, value);
        }
        public DialogDatePickerViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;
            CancelCommand = new Command(ExecuteCancelCommand);
            OKCommand = new Command(ExecuteOKCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        async void ExecuteOKCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Convert.ToDateTime returns DateTime.MinValue for null and parses strings
                    // with the current culture. If the conversion throws, the exception is logged
                    // and the dialog stays open.
                    SelectedDate = Convert.ToDateTime(PickerDate);
                    var navigationParams = new NavigationParameters();
                    // Only this path adds a parameter, so a missing "pickerSelectedDate" key tells
                    // the caller the dialog was cancelled.
                    navigationParams.Add("pickerSelectedDate", SelectedDate);
                    await NavigationService.GoBackAsync(navigationParams);
                }
                catch (Exception exp)
                {
                    Logger.LogException(exp, "ExecuteOKCommand", this.GetType().ToString(), "");
                }
                finally
                {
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
                catch (Exception exp)
                {
                    Logger.LogException(exp, "ExecuteCancelCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
     }
}
