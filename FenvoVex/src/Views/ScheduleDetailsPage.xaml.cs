/*
 * Builds the page from compiled XAML, gives the periods list an item template made in code, then
 * binds the view model passed to the constructor.
 */
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleDetailsPage : BaseContentPage
    {
        public ScheduleDetailsPage(FenvoVex.ViewModels.ScheduleDetailsPageViewModel vm)
        {
            InitializeComponent();
            // periodsList exists only after InitializeComponent runs, so this must follow it.
            periodsList.ItemTemplate = CreatePeriodTemplate();
            BindingContext = vm;
        }

        private sealed partial class CallbackState
        {
            public CallbackState()
            {
            }
        }
    }
}
