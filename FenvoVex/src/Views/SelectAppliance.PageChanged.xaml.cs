/*
 * Sets the selection page's accessibility text when the page is built, and each time it appears
 * broadcasts a page-changed message carrying the page's runtime type.
 */
using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Validation;
using FenvoVex.Resx;
using FenvoVex.TapGestureFollowUp;
using FenvoVex.ViewModels;
using FenvoVex.Common.Util;
using FenvoVex.Services.Loading;
using FenvoVex.Model;
using Syncfusion.Maui.PullToRefresh;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SelectAppliance : BaseContentPage
{
    public SelectAppliance()
    {
        InitializeComponent();
        Utils.SetAccessibilityText(this, LanguageResources.selectAppliance_labelContent);
    }

    /// <inheritdoc />
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // GetType() gives the runtime type, so a subclass of this page reports its own type rather
        // than SelectAppliance.
        WeakReferenceMessenger.Default.Send(new PageChangedMessage(GetType()));
    }
}
