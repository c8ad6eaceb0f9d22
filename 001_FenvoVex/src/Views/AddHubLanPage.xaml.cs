using FenvoVex.Common.Effects;
using FenvoVex.Common.RestCore;
using FenvoVex.Effects;
using FenvoVex.Models;
using FenvoVex.Resx;
using FenvoVex.ServiceError;
using FenvoVex.Services.Interfaces;
using FenvoVex.Utils;
using FenvoVex.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Constants;
using static FenvoVex.Constants.GlobalConstants;
using static FenvoVex.Constants.ApiHttpConstants;
using FenvoVex.Models.Responses;
using FenvoVex.NotificationService;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddHubLanPage : BaseContentPage
    {
    }
}
