/*
 * Sets up a copy-to-day popup from the view model that the XAML supplies as binding context. It
 * adds the current day to the view model's day lists, switches the texts when a plan is being
 * copied, and lets the view model close the popup with a result.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Views;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.ViewModels.Dialogs;

namespace FenvoVex.Views.Dialogs;

[SuppressMessage("Performance", "VSTHRD100:Avoid async void methods", Justification = "Async Void is ok for relay commands.")]
public partial class DialogCopyToDay : Popup
{
    public DialogCopyToDay(short currentDay, bool copyPlanContext = false)
	{
		InitializeComponent();

        // If the binding context is not this view model type, nothing is configured.
        if (BindingContext is DialogCopyToDayViewModel viewModel)
        {
            viewModel.CurrentDay = currentDay;

            // The current day is added before Days and ListOfDays are built from DayList, so both
            // include it.
            viewModel.DayList.Add(viewModel.CurrentDay);
            viewModel.Days = new System.Collections.ObjectModel.ObservableCollection<short>(viewModel.DayList);

            foreach (var day in viewModel.DayList)
            {
                // The cast maps 0 to Sunday through 6 to Saturday.
                viewModel.ListOfDays.Add((DayOfWeek)day);
            }

            if (copyPlanContext)
            {
                viewModel.ScheduleCopyDay = true;
                viewModel.Title = LanguageResources.CopyProfile;
                viewModel.Detail = LanguageResources.ChooseWhichDaysYouWantToCopyTheProfilePeriodsTo;
                viewModel.ButtonText = LanguageResources.CopyProfile;
            }

            // The view model calls this to close the popup and return its result.
            viewModel.ClosePopupAction = async (CopyToDaysPopupResult param) =>
            {
                await CloseAsync(param);
            };
        }
    }
}
