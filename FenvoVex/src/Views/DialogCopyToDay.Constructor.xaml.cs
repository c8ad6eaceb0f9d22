/*
 * The DialogCopyToDay popup page is built by loading its compiled XAML layout in the constructor.
 */
using System.Reactive.Linq;
using FenvoVex.Controls;
using Prism.AppModel;
using Prism.Navigation;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DialogCopyToDay : CustomPopupPage
	{
		public DialogCopyToDay()
		{
			// Named XAML elements stay null until this runs.
			InitializeComponent();
		}
	}
}
