/*
 * Page that loads its XAML layout, then binds it to the supplied view model.
 */
using FenvoVex.Converters;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class SelectZone : BaseContentPage
{
	public SelectZone(SelectZoneViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
    }
}
