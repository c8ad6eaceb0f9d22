using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using Microsoft.Maui.Controls;
using FenvoVex.Resx;

namespace FenvoVex.ViewModels.Dialogs
{
    /// <summary>
    /// Holds the state of the popup that copies one day's plan to other days. Selection lives in
    /// DayList, and Days is a fresh copy of it for the view, so code that edits DayList directly
    /// must also reassign Days before the UI shows the change.
    /// </summary>
    public class DialogCopyToDayViewModel : ObservableObject
    {
        /// <summary>
        /// The method to run when the popup has completed. 
        /// </summary>
        public Func<CopyToDaysPopupResult, Task> ClosePopupAction;
        
        /// <summary>
        /// This is the day that the user is copying the plan from.
        /// This day will be unselectable by the user
        /// </summary>
        public short CurrentDay;

        /// <summary>
        /// Indicates if the intent is to copy a schedule day (true) or a weekly plan (false)
        /// </summary>
        public bool ScheduleCopyDay;

        private ICommand cancelCommand;
        private ICommand copyPlanCommand;
        private ICommand daySelectedCommand;

        /// <summary>
        /// An list of day numbers which are selected to be copied to
        /// </summary>
        public List<short> DayList = new List<short>();

        /// <summary>
        /// A List of type DayOfWeek, used for logging, as DayOfWeek will provide more 
        /// context to the day number given when any error occurs, or for any service calls
        /// </summary>
        public List<DayOfWeek> ListOfDays = new List<DayOfWeek>();

        private ObservableCollection<short> days = new ObservableCollection<short>();
        private string title = LanguageResources.CopyDailyPlan;
        private string detail = LanguageResources.ChooseWhichDaysYouWantToCopyTheScheduleTo;
        private string buttonText = LanguageResources.CopyPlan;
        private bool canNavigate = true;

        /// <summary>
        /// Command when the Cancel button is pressed.
        /// </summary>
        public ICommand CancelCommand {
            get => cancelCommand;
            set {
                if(Equals(cancelCommand, value))
                    return;
                cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        /// <summary>
        /// Command to run when the Plan button is pressed.
        /// </summary>
        public ICommand CopyPlanCommand {
            get => copyPlanCommand;
            set {
                if(Equals(copyPlanCommand, value))
                    return;
                copyPlanCommand = value;
                OnPropertyChanged(nameof(CopyPlanCommand));
            }
        }

        /// <summary>
        /// Command when a Day is selected.
        /// </summary>
        public ICommand DaySelectedCommand {
            get => daySelectedCommand;
            set {
                if(Equals(daySelectedCommand, value))
                    return;
                daySelectedCommand = value;
                OnPropertyChanged(nameof(DaySelectedCommand));
            }
        }

        /// <summary>
        /// Commands are built once here. Their setters only raise PropertyChanged when a different
        /// instance is assigned.
        /// </summary>
        public DialogCopyToDayViewModel() {
            CancelCommand = new Command(ExecuteCancelCommand);
            CopyPlanCommand = new Command(ExecuteCopyPlanCommand);
            DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
        }

        /// <summary>
        /// The list of selected day numbers the popup will display.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local", Justification = "Bound in the view")]
        public ObservableCollection<short> Days {
            get => days;
            set {
                if(Equals(days, value))
                    return;
                days = value;
                OnPropertyChanged(nameof(Days));
            }
        }

        /// <summary>
        /// Title.
        /// </summary>
        public string Title {
            get => title;
            set {
                if(string.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Instructional Message for the day selection.
        /// </summary>
        public string Detail {
            get => detail;
            set {
                if(string.Equals(detail, value, StringComparison.Ordinal))
                    return;
                detail = value;
                OnPropertyChanged(nameof(Detail));
            }
        }

        /// <summary>
        /// The text to display on the OK button.
        /// </summary>
        public string ButtonText {
            get => buttonText;
            set {
                if(string.Equals(buttonText, value, StringComparison.Ordinal))
                    return;
                buttonText = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        /// <summary>
        /// Should the items on the page allow to be touched/clicked.
        /// </summary>
        public bool CanNavigate {
            get => canNavigate;
            set {
                if(canNavigate == value)
                    return;
                canNavigate = value;
                OnPropertyChanged(nameof(CanNavigate));
            }
        }

        /// <summary>
        /// Cancel closes the popup with a null result, so the caller must treat null as "nothing
        /// copied". If ClosePopupAction is unset, the null-conditional yields a null task and
        /// awaiting it throws inside an async void method.
        /// </summary>
        async void ExecuteCancelCommand(object obj) {
            
            Logger.LogEvent($"User has pressed the cancel button. Current Day: {(DayOfWeek)CurrentDay} Day List: {string.Join(", ", ListOfDays)}");

            // CanNavigate guards against a second tap while the close is still awaited. The
            // finally block restores it even if the close throws.
            if(CanNavigate) {
                CanNavigate = false;
                try {
                    Logger.LogEvent($"Navigating back from {nameof(DialogCopyToDayViewModel)}. Current Day: {(DayOfWeek)CurrentDay} Day List: {string.Join(", ", ListOfDays)}");
                    await ClosePopupAction?.Invoke(null);
                }
                finally {
                    CanNavigate = true;
                }
            }
        }
        
        /// <summary>
        /// The result carries DayList itself, not a copy. Later changes to DayList on this instance
        /// are therefore visible to whoever holds the result.
        /// </summary>
        async void ExecuteCopyPlanCommand(object obj) {
            
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    //Remove the current day from the list, if the intent is to copy a weekly plan and not a schedule day
                    if (!ScheduleCopyDay)
                    {
                        DayList.Remove(CurrentDay);
                    }
                    // ToDays may be empty if no other day was chosen, and the caller must handle
                    // that. Any exception from the close, including an unset ClosePopupAction, is
                    // logged rather than rethrown.
                    await ClosePopupAction?.Invoke(new CopyToDaysPopupResult
                    {
                        ToDays = DayList,
                        FromDay = CurrentDay
                    });
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Toggles one day in or out of the selection. The command parameter must convert to a
        /// short day number, such as 0 for Sunday through 6 for Saturday as used by the DayOfWeek
        /// casts. A value that cannot convert is logged and ignored.
        /// </summary>
        void ExecuteDaySelectedCommand(object obj) {
            
            try {
                short day = Convert.ToInt16(obj);

                //if the day that was selected was the current day and this is a day plan and not a whole week plan, just return, 
                //because the user should not copy a day plan to itself, and the days should not 
                //be de/selected like normal, because that day has to remain selected at all times
                if (!ScheduleCopyDay && day == CurrentDay)
                {
                    return;
                }
                //If day is found, remove it. Otherwise, add it.
                if (DayList.Contains(day))
                {
                    Logger.LogEvent($"User has pressed to deselect a day. Day deselected: {(DayOfWeek)day}");
                    DayList.Remove(day);
                }
                else
                {
                    Logger.LogEvent($"User has pressed to select a day. Day selected: {(DayOfWeek)day}");
                    DayList.Add(day);
                }

                //Lets tell our UI about the changes, since the property is observable.
                Days = new ObservableCollection<short>(DayList);
            }
            catch (Exception e) {
                Logger.LogException(e);
            }
        }
    }
}
