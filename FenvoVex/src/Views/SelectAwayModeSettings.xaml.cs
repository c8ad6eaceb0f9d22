/*
 * Hosts a carousel bound to an injected view model and passes each selection's index, as text, to
 * the view model's temperature command.
 */
using FenvoVex.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.Carousel;
using Syncfusion.Maui.Core.Carousel;


namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SelectAwayModeSettings : BaseContentPage
{
	public SelectAwayModeSettings(SelectAwayModeSettingsViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

    private void carousel_SelectionChanged(object sender, Syncfusion.Maui.Core.Carousel.SelectionChangedEventArgs e)
    {
        // The position is sent, not the item's content; selecting the third item gives "2".
        string selectedText = (sender as SfCarousel).SelectedIndex.ToString();
        SelectAwayModeSettingsViewModel myVM = BindingContext as SelectAwayModeSettingsViewModel;

        // Nothing runs if the binding context isn't this view model type or the command is null.
        if (myVM != null)
        {
            myVM.TemperatureChangedCommand?.Execute(selectedText);
        }
    }

    protected override void OnDisappearing()
    {

    }
}
