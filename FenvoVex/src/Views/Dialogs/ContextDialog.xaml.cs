#if IOS
using Foundation;
#endif

using CommunityToolkit.Maui.Views;
using FenvoVex.ViewModels.Dialogs;


namespace FenvoVex.Views.Dialogs
{
    public partial class ContextDialog : Popup
    {
        public ContextDialog(Model.Common.DialogConfig config)
        {
            InitializeComponent();

            if (BindingContext is MessageDialogViewModel message)
            {
                message.DialogConfig = config;
                message.ClosePopupAction = async () =>
                {
                    await CloseAsync();
                };
            }
        }
    }
}
