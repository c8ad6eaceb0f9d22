namespace FenvoVex.Common.Constants
{
    /// <summary>
    /// Property names passed to OnPropertyChanged.
    /// </summary>
    public static class PropertyConstants
    {
        public const string ApplyToProfile = nameof(ApplyToProfile);
        public const string HasNoProfiles = nameof(HasNoProfiles);
        public const string IsRefreshing = nameof(IsRefreshing);
        public const string OpenCopyPlanContextCommand = nameof(OpenCopyPlanContextCommand);
        public const string OpenDialogProfileContextCommand = nameof(OpenDialogProfileContextCommand);
        public const string ProfileName = nameof(ProfileName);
        public const string Profiles = nameof(Profiles);
        public const string RefreshProfilesCommand = nameof(RefreshProfilesCommand);
        public const string SelectedProfile = nameof(SelectedProfile);
        public const string ShowTitle = nameof(ShowTitle);
    }
}
