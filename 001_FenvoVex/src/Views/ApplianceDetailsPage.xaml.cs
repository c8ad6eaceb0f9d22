using FenvoVex.Behaviors;
using FenvoVex.Interfaces;
using FenvoVex.IoTHubService;
using FenvoVex.Models;
using FenvoVex.Resources;
using FenvoVex.Services;
using FenvoVex.Services.Authentication;
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;

namespace FenvoVex.Views;

/// <summary>
/// ApplianceDetailsPage.
/// Implements the <see cref="BaseContentPage" />
/// </summary>
/// <seealso cref="BaseContentPage" />
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ApplianceDetailsPage : BaseContentPage
{
}
