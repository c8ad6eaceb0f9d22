/*
 * Nests a private sealed state class inside the partial settings page and gives it an empty
 * constructor.
 */
using E2EE;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HotWaterSettingsPage : BaseContentPage
{
    private sealed partial class HotWaterState
    {
        /// <summary>
        /// Runs no logic beyond any field initializers the class declares.
        /// </summary>
        public HotWaterState()
        {
        }
    }
}
