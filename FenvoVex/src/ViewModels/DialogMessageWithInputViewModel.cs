/*
 * Backs a message dialog with a text field for an email address. The DialogMessage arrives under
 * "message" and is read in both the navigating-to and navigated-to handlers, so whichever one
 * carries it sets Message. A tap sets Result to the button's parameter text and returns the
 * message under "message" and the typed text under "Email". CanNavigate blocks repeat taps during
 * navigation.
 */
namespace FenvoVex.ViewModels
{
    using FenvoVex.Common.Utils;
    using FenvoVex.Interfaces;
    using FenvoVex.Model;
    using Prism.Navigation;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogMessageWithInputViewModel : BaseViewModel
    {
        public ICommand ButtonTappedCommand { get; set; }

        DialogMessage _Message;

        public DialogMessage Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }
        string _Email;

        /// <summary>
        /// This property is bound to the input field. Its text is sent back as typed, with no
        /// trimming or validation, and it is null if never set.
        /// </summary>
        public string Email { get => _Email; set => SetProperty(ref _Email, value); }

        public DialogMessageWithInputViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("message"))
            {
                Message = parameters.GetValue<DialogMessage>("message");
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("message"))
            {
                Message = parameters.GetValue<DialogMessage>("message");
            }
        }

        async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Message.Result = obj.ToString();
                    var navigationParams = new NavigationParameters();
                    navigationParams.Add("message", Message);
                    // Email is sent for every button, not only a confirming one, so the caller
                    // uses Message.Result to decide whether to use it.
                    navigationParams.Add("Email", Email);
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
