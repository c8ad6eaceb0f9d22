/*
 * Page that receives its view model through the constructor and forwards each carousel selection
 * to that view model's temperature command.
 */
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SelectBoostModeSettings : BaseContentPage
{
    public SelectBoostModeSettings(SelectBoostModeSettingsViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    void carousel_SelectionChanged(object sender, Syncfusion.Maui.Core.Carousel.SelectionChangedEventArgs e)
    {
        // The selected index becomes a string, so index 3 is passed as "3".
        var currentTemperature = (sender as Syncfusion.Maui.Carousel.SfCarousel).SelectedIndex.ToString();
        if ((BindingContext as SelectBoostModeSettingsViewModel) is { } vm)
        {
            // Nothing runs if the command is null.
            vm.TemperatureChangedCommand?.Execute(currentTemperature);
        }
    }

    /// <summary>
    /// The empty body replaces the base behavior when the page disappears.
    /// </summary>
    protected override void OnDisappearing()
    {
    }
}
