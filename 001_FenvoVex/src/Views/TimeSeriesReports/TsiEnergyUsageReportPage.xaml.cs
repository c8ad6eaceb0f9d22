using CommunityToolkit.Maui.Core;
using FenvoVex.Interface;
using FenvoVex.ViewModels;
using FenvoVex.ViewModels.TimeSeriesReports;

namespace FenvoVex.Views.TimeSeriesReports;

public partial class TsiEnergyUsageReportPage : BaseContentPage
{
}
