/*
 * A TimePicker subclass with no added behavior, usable as a distinct type.
 */
using Xamarin.Forms;

namespace FenvoVex.Controls
{
    public class BorderlessTimePicker : TimePicker
    {
        public BorderlessTimePicker()
        {
        }
    }
}
