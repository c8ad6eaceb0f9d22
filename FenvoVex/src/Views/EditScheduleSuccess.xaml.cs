/*
 * Page that receives its view model through the constructor and binds to it.
 */
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EditScheduleSuccess : BaseContentPage
{
    public EditScheduleSuccess(EditScheduleSuccessViewModel vm)
	{
		InitializeComponent();
        BindingContext = vm;
    }

	/// <summary>
	/// Returning true marks the back press as handled, so the back button cannot leave this page.
	/// </summary>
	protected override bool OnBackButtonPressed() => true;
}
