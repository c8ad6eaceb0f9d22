using FenvoVex.Common.Constants;
using FenvoVex.ViewModels;
using Syncfusion.Maui.TabView;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditHubNetwork : BaseContentPage
    {
    }

}
