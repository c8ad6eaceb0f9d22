using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// Sign-in and sign-up start page, with the intro cards and the help menu.
/// </summary>
public partial class LoginSignup : BaseContentPage
{
    public LoginSignup(LoginSignupViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
