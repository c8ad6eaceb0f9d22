using FenvoVex.Exceptions;
using FenvoVex.Factories;
using FenvoVex.Interfaces;
using FenvoVex.Models;
using FenvoVex.ViewModels;
using FenvoVex.ViewModels.Menus;
using FenvoVex.ViewModels.Rows.OverviewRows.Expandable;
using FenvoVex.ViewModels.Rows.OverviewRows.Expandable.OverviewSubRows;
using FenvoVex.ViewModels.Rows.OverviewRows.Expandable.OverviewSubRows.OptionsBottomSheet;
using FenvoVex.ViewModels.Rows.OverviewRows.OverviewSubRows;
using FenvoVex.Views.Components;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ApplianceOverviewPage : BaseContentPage
{
}
