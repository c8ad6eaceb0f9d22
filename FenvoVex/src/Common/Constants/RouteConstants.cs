namespace FenvoVex.Common.Constants
{
    /// <summary>
    /// Shell routes of pages (as registered in MauiProgram).
    /// </summary>
    public static class RouteConstants
    {
        public const string ApplianceDetailsPage = nameof(ApplianceDetailsPage);
        public const string ChangeHWTemperatureSettings = nameof(ChangeHWTemperatureSettings);
        public const string DeleteSuccess = nameof(DeleteSuccess);
        public const string RenameAppliance = nameof(RenameAppliance);
        public const string TsiEnergyUsageReportPage = nameof(TsiEnergyUsageReportPage);
    }
}
