/*
 * A resource dictionary whose entries InitializeComponent loads from its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.ProgressBar
{
    public partial class SfStepProgressBarTheme : ResourceDictionary
    {
        public SfStepProgressBarTheme()
        {
            InitializeComponent();
        }
    }
}
