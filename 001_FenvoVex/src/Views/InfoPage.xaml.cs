using FenvoVex.Common.Interfaces;
using FenvoVex.ViewModels;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InfoPage : BaseContentPage
{
    public InfoPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Resolved here, not in the constructor, because Handler and its MauiContext exist only
        // once the page is attached; before that the service would be null.
        var service = Handler?.MauiContext?.Services?.GetRequiredService<IInformationService>();
        // A new view model is built on every appearance, so state such as the overlay or hidden
        // toggles resets each time.
        BindingContext = new InfoPageViewModel(service);
    }
}
