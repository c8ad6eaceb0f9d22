/*
 * Backs a dialog in which the user picks further days to copy one day's plan onto. The opening
 * page passes the source day under "currentDay", and that day seeds the selection. Each tap
 * toggles a day in a private list and republishes the list through Days. Confirming sends a
 * CopyToDaysPopupResult back with the source day taken out of the targets, and cancelling returns
 * with no parameters. CanNavigate guards both navigating commands, so taps made while a navigation
 * is pending are ignored.
 */
namespace FenvoVex.ViewModels
{
    using FenvoVex.Common.Utils;
    using FenvoVex.Model;
    using Prism.Navigation;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogCopyToDayViewModel : BaseViewModel
    {
        /// <summary>
        /// This is the source day of the copy. It stays selected while the dialog is open, because
        /// tapping it is ignored, and it is left out of the result.
        /// </summary>
        short _CurrentDay;
        public ICommand CancelCommand { get; set; }
        public ICommand CopyPlanCommand { get; set; }
        public ICommand DaySelectedCommand { get; set; }
        ObservableCollection<short> _Days = new ObservableCollection<short>();
        /// <summary>
        /// Selected days
        /// </summary>
        public ObservableCollection<short> Days
        {
            get => _Days;
            set => SetProperty(ref _Days, value);
        }
        /// <summary>
        /// This is the working selection that Days mirrors. Days is rebuilt from it after every
        /// change, so bindings receive a fresh collection through the setter rather than
        /// item-by-item updates.
        /// </summary>
        List<short> _DayList = new List<short>();

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="navigationService"></param>
        public DialogCopyToDayViewModel(INavigationService navigationService) : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            CopyPlanCommand = new Command(ExecuteCopyPlanCommand);
            DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
        }

        /// <summary>
        /// Navigating to 
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("currentDay"))
                {
                    _CurrentDay = parameters.GetValue<short>("currentDay");
                    _DayList.Add(_CurrentDay);
                    // The source day shows as selected from the start: for example, a currentDay
                    // of 2 gives Days {2}.
                    Days = new ObservableCollection<short>(_DayList);
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(exp, "OnNavigatingTo", this.GetType().ToString(), "");
            }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        /// <param name="obj"></param>
        async void ExecuteCancelCommand(object obj)
        {
            if (CanNavigate)
            {
                // Clearing the flag before the await means a second tap during navigation fails
                // the check above. The finally block restores the flag even if GoBackAsync throws.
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

        /// <summary>
        /// Copy
        /// </summary>
        /// <param name="obj"></param>
        async void ExecuteCopyPlanCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The source day is dropped so that only target days remain. For example, with
                    // current day 2 and taps on 4 and 5, _DayList {2,4,5} becomes ToDays {4,5}
                    // with FromDay 2.
                    _DayList.Remove(_CurrentDay);

                    var navigationParams = new NavigationParameters();
                    // ToDays is assigned the _DayList field itself, not a new list.
                    navigationParams.Add("copyToDaysPopupResult", new CopyToDaysPopupResult() { ToDays = _DayList, FromDay = _CurrentDay });
                    await NavigationService.GoBackAsync(navigationParams);
                }
                catch (Exception exp)
                {
                    Logger.LogException(exp, "ExecuteCopyPlanCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        
        /// <summary>
        /// Day selected
        /// </summary>
        /// <param name="obj"></param>
       void ExecuteDaySelectedCommand(object obj)
        {
            try
            {
                // The command parameter is converted to a day number, so "3" gives 3. A value that
                // cannot convert throws; the exception is logged and the selection is left
                // unchanged.
                var day = Convert.ToInt16(obj);
                // Tapping the source day does nothing, so it cannot be deselected.
                if (day == _CurrentDay)
                    return;
                // This toggles the day: a day already selected is removed, and an unselected one
                // is added.
                if (_DayList.Contains(day))
                {
                    _DayList.Remove(day);
                }
                else
                {
                    _DayList.Add(day);
                }
                Days = new ObservableCollection<short>(_DayList);
            }
            catch (Exception exp)
            {
                Logger.LogException(exp, "ExecuteDaySelectedCommand", this.GetType().ToString(), "");
            }
        }
    }
}
