using FenvoVex.Services.Interfaces;
using FenvoVex.ViewModels;
using FenvoVex.Views;
using Xunit;

namespace FenvoVex.Tests;

[Collection("phone")]
public class StartTests
{
    private readonly Phone _phone;

    public StartTests(Phone phone)
    {
        _phone = phone;
    }

    [Fact]
    public void NewUserStartsOnLoginSignup()
    {
        Assert.IsType<LoginSignup>(_phone.StartPage);
        Assert.IsType<LoginSignupViewModel>(_phone.StartPage.BindingContext);
    }

    [Fact]
    public async Task SignUpCreatesTheUserOnTheServer()
    {
        await _phone.SignIn("signup@example.com", "Sign Up");

        var user = await _phone.Get<IAPIService>().GetUserDetails();
        Assert.Equal("signup@example.com", user.EmailAddress);
        Assert.Equal("Sign", user.FirstName);
    }
}
