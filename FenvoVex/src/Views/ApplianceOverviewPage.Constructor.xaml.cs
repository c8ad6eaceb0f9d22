/*
 * Wires the page to its view model: the constructor sets it as binding context, gives both period
 * lists item templates and binds the primary button's text, while carousel selection changes go to
 * the view model's temperature command.
 */
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views;

public partial class ApplianceOverviewPage : BaseContentPage
{
    #region Protected Properties

    protected BaseViewModel BaseViewModel { get; }

    #endregion

    #region Constructors

    public ApplianceOverviewPage(ApplianceOverviewPageViewModel pageViewModel)
    {
        BaseViewModel = pageViewModel;
        // Runs before the named XAML elements are touched, since it is what assigns them.
        InitializeComponent();
        BindingContext = pageViewModel;
        PeriodsToday.ItemTemplate = CreatePeriodTemplate();
        PeriodsTomorrow.ItemTemplate = CreatePeriodTemplate();

        PrimaryButton.SetBinding(
            Button.TextProperty,
            new Binding(nameof(ApplianceOverviewPageViewModel.AdvanceButtonText), source: pageViewModel));
    }

    #endregion

    /// <summary>
    /// A selected index of 2 is sent as "2"; if the binding context is another type or the command
    /// is null, nothing runs.
    /// </summary>
    private void carousel_SelectionChanged(object sender, Syncfusion.Maui.Core.Carousel.SelectionChangedEventArgs e)
    {
        (BindingContext as ApplianceOverviewPageViewModel)?.TemperatureChangedCommand?.Execute(e.CurrentIndex.ToString());
    }
}
