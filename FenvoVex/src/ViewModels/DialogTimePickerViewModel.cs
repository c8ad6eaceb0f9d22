/*
 * Shows a time-picker dialog and returns the picked hour and minute to the page that opened it.
 * OnNavigatingTo stores the picker type the caller passed, the view fills PickerTime, and OK turns
 * PickerTime into SelectedTime and goes back with both the type and the time. Cancel goes back
 * with no parameters. Both commands clear CanNavigate while they await, so a tap made while the
 * flag reads false does nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Utils;
using FenvoVex.Interfaces;
using Prism.AppModel;
using Prism.Navigation;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class DialogTimePickerViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;

        /// <summary>
        /// Picker type received on navigation and sent back unchanged on OK; it stays at the enum's
        /// default value when the caller passes no "timePickerType".
        /// </summary>
        ETimePickerType _TimePickerType;

        public ICommand CancelCommand { get; set; }
        public ICommand OKCommand { get; set; }

        /// <summary>
        /// Read on OK as the hour at index 0 and the minute at index 1.
        /// </summary>
        private ObservableCollection<object> _PickerTime;
        public ObservableCollection<object> PickerTime
        {
            get { return _PickerTime; }
            set { SetProperty(ref _PickerTime, value); }
        }

        private TimeSpan _SelectedTime;
        public TimeSpan SelectedTime
        {
            get { return _SelectedTime; }
            set { SetProperty(ref _SelectedTime, value); }
        }

        public DialogTimePickerViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;

            CancelCommand = new Command(ExecuteCancelCommand);
            OKCommand = new Command(ExecuteOKCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                // Without the key the field keeps its earlier value; any exception from reading
                // the value is logged below rather than rethrown.
                if (parameters.ContainsKey("timePickerType")) 
                {
                    _TimePickerType = parameters.GetValue<ETimePickerType>("timePickerType");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", this.GetType().ToString());
            }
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
                    // Each item goes through Convert.ToInt32, so items "7" and "30" give 07:30:00,
                    // and seconds are always zero; a null or too-short PickerTime throws into the
                    // catch, so GoBackAsync is never reached and the dialog stays open.
                    SelectedTime = new TimeSpan(Convert.ToInt32(PickerTime[0]), Convert.ToInt32(PickerTime[1]), 0);

                    var navParams = new NavigationParameters
                    {
                        { "timePickerType", _TimePickerType},
                        { "selectedTime", SelectedTime }
                    };
                    await NavigationService.GoBackAsync(navParams);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteOKCommand", this.GetType().ToString());
                }
                finally
                {
                    // Restored in finally so the next tap is handled even after a logged failure.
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
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCancelCommand", this.GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
