/*
 * Code-behind for a XAML view that builds its markup, then binds it to the injected view model.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Converters;
using FenvoVex.Resx;
using FenvoVex.ViewModels;
using Microsoft.Maui.Graphics;
using Aspects = Microsoft.Maui.Aspect;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace FenvoVex.Views;

public partial class AddEditSchedulePeriod
{
    public AddEditSchedulePeriod(AddEditSchedulePeriodViewModel vm)
    {
        InitializeComponent();

        // Assigning after InitializeComponent lets the bindings declared in the XAML resolve
        // against this view model.
        BindingContext = vm;
    }
}
