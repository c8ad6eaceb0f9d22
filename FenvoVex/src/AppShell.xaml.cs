/*
 * Shell subclass whose constructor loads its XAML-declared content through the generated
 * InitializeComponent.
 */
namespace FenvoVex
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
