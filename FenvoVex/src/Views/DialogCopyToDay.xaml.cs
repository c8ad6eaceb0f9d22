/*
 * Popup page whose constructor does nothing but build the layout compiled from its XAML markup.
 */
using FenvoVex.Controls;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogCopyToDay : CustomPopupPage
    {
        public DialogCopyToDay()
        {
            InitializeComponent();
        }
    }
}
