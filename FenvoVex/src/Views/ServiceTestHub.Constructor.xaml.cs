/*
 * Builds the ServiceTestHub page from its XAML markup, which the XamlCompilation attribute
 * compiles at build time; the constructor does nothing beyond loading that markup.
 */
using FenvoVex.Common.BLE;
using FenvoVex.Common.Enums;
using FenvoVex.Common.Extensions;
using FenvoVex.Common.Logging.Services;
using FenvoVex.Common.Resx;
using FenvoVex.Common.Utilities;
using FenvoVex.Views.Base;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Newtonsoft.Json;
using Syncfusion.Maui.Inputs;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using static Microsoft.Maui.ApplicationModel.Permissions;
using FenvoVex.Controls;
using System.Reactive.Concurrency;
namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ServiceTestHub : BaseContentPage
{
    public ServiceTestHub()
    {
        // InitializeComponent builds the controls declared in the page's XAML, so any x:Name
        // fields stay null until this call returns.
        InitializeComponent();
    }
}
