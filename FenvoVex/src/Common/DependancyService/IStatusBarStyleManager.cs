/*
 * Abstracts switching the status bar between light and dark themes and visibility.
 */
namespace FenvoVex.Common.DependancyService
{
    public interface IStatusBarStyleManager
    {
        void SetLightTheme();

        void SetDarkTheme();

        void ShowStatusBar();

        void HideStatusBar();
    }
}
