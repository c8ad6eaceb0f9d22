/*
 * XAML-compiled page that binds its controls to a view model passed into its constructor.
 */
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AddEditProfilePeriod : BaseContentPage
{
    public AddEditProfilePeriod(AddEditProfilePeriodViewModel vm)
    {
        InitializeComponent();

        // Set after InitializeComponent so the context flows down to the controls it built.
        BindingContext = vm;
    }
}
