/*
 * Code-behind for a MAUI page that builds its compiled XAML layout and binds it to the view model
 * passed in.
 */
using System.CodeDom.Compiler;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Converters;
using FenvoVex.Converters;
using FenvoVex.Resx;
using FenvoVex.Controls;


using FenvoVex.ViewModels;


using FenvoVex.Model;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AddUserToHub : BaseContentPage
{
	public AddUserToHub(AddUserToHubViewModel vm)
	{
		InitializeComponent();
		// Bindings declared in the XAML resolve against this view model.
		BindingContext = vm;
	}
}
