/*
 * Backs a text-only message dialog. The DialogMessage arrives under "messageToDisplay", and a
 * button tap records that button's parameter text in Result and returns the message under
 * "message". CanNavigate is cleared while navigating, so repeat taps do nothing.
 */
namespace FenvoVex.ViewModels
{
    using FenvoVex.Common.Constants;
    using FenvoVex.Resx;
    using FenvoVex.Model;
    using Prism.Navigation;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogMessageNoImageViewModel : BaseViewModel
    {
        public ICommand ButtonTappedCommand { get; set; }

        DialogMessage _Message;
        public DialogMessage Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        public DialogMessageNoImageViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // If the key is absent, Message stays null.
            if (parameters.ContainsKey("messageToDisplay"))
            {
                Message = parameters.GetValue<DialogMessage>("messageToDisplay");
            }
        }

        async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Result carries which button was pressed, for example "Cancel" when that is
                    // the bound parameter; the caller reads it from the returned message.
                    Message.Result = obj.ToString();
                    var navigationParams = new NavigationParameters();
                    navigationParams.Add("message", Message);
                    await NavigationService.GoBackAsync(navigationParams);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
