/*
 * Builds the page's XAML-defined layout, then binds it to the view model passed in by the caller.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.ViewModels;
using FFImageLoading.Helpers;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.TabView;

namespace FenvoVex.Views;

public partial class ScheduleSettingsPage : BaseContentPage
{
    public ScheduleSettingsPage(ScheduleSettingsPageViewModel viewModel)
    {
        InitializeComponent();
        // Child elements inherit this binding context unless they set their own.
        BindingContext = viewModel;
    }
}
