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
    public async Task NewUserStartsOnLoginSignup()
    {
        var page = await _phone.WaitFor<LoginSignup>();

        Assert.IsType<LoginSignupViewModel>(page.BindingContext);
    }
}
