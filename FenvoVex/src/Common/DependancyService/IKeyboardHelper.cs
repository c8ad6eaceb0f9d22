/*
 * Abstracts a platform-specific call that hides the on-screen keyboard.
 */
namespace FenvoVex.Common.DependancyService
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
