/*
 * Separate Shell subclass; its constructor likewise builds the content declared in its own XAML.
 */
namespace FenvoVex
{
    public partial class AppShellNavWorkaround : Shell
    {
        public AppShellNavWorkaround()
        {
            InitializeComponent();
        }
    }
}
