/*
 * An Entry that replaces its text with the trimmed text each time it loses focus; a null Text
 * makes Trim throw, and the empty catch swallows that.
 */
using System;
using Xamarin.Forms;

namespace FenvoVex.Controls
{
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
            this.Unfocused += BorderlessEntry_Unfocused;          
        }

        void BorderlessEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                if (!e.IsFocused)
                {
                    Text = Text.Trim();
                }
            }
            catch { }
        }
    }
}
