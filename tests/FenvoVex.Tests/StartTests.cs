using Acr.UserDialogs;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.ViewModels;
using FenvoVex.ViewModels.Dialogs;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using Microsoft.Identity.Client;
using Xunit;

namespace FenvoVex.Tests;

/// <summary>
/// Start, sign in and sign up, no internet. The kept user and the version gate are decided
/// once, by the loading page at the app's start (LoadingPageViewModel.DoNavigation runs on the start
/// message only), so they are seen in launcher runs, not here.
/// </summary>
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

    [Fact]
    public async Task SignInArrivesOnMainPageWithTheUsersHubs()
    {
        await _phone.SignIn("hubs@start.example", "Hugh Hubs");
        var api = _phone.Get<IAPIService>();
        // Setup: a seed hub nobody holds, registered as the add-hub pages register it; removed at the end.
        VerifyOrAddHubResult free = null;
        foreach (var (id, code) in new[] { ("0A1B2C3D4E05", "789555") })
        {
            free = await api.VerifyHubIdAndCode(id, code);
            if (free.ResultCode == (int)HubValidationResultCodes.Valid)
                break;
        }
        Assert.Equal((int)HubValidationResultCodes.Valid, free.ResultCode);
        free.HubDetails.FriendlyName = "Start hub";
        await api.RegisterNewHub(new AddHubRequest { HubDetails = free.HubDetails });
        try
        {
            await _phone.SignOut();
            await _phone.SignIn("hubs@start.example", "Hugh Hubs");

            await _phone.WaitFor<MainPage>(p => ((MainPageViewModel)p.BindingContext).Hubs?.Any(h => h.FriendlyName == "Start hub") == true);
        }
        finally
        {
            await _phone.Get<IAPIService>().RemoveHub(new HubParameter { HubId = free.HubDetails.HubId });
        }
    }

    [Fact]
    public async Task TermsLinksOpenTheirAddressesAndASecondUserSignsInAfterSignOut()
    {
        await _phone.SignIn("first@start.example", "First User");
        await _phone.SignOut();

        _phone.NextSignIn = new SignInAnswer { Email = "second@start.example", Name = "Second User" };
        await _phone.Tap(await _phone.WaitFor<LoginSignup>(), nameof(LoginSignupViewModel.UserSignInSignUpCommand));
        var terms = await _phone.WaitFor<DialogMessageTerms>();
        var opened = await _phone.Opened(async () =>
        {
            await _phone.Tap(terms, nameof(DialogMessageTermsViewModel.PrivacyPolicyCommand));
            await _phone.Tap(terms, nameof(DialogMessageTermsViewModel.TermsAndConditionsCommand));
            await _phone.Tap(terms, nameof(DialogMessageTermsViewModel.CookiePolicyCommand));
        });
        Assert.Equal(3, opened.Distinct().Count());
        await _phone.Tap(terms, nameof(DialogMessageTermsViewModel.AcceptButtonCommand));

        await _phone.WaitFor<MainPage>(p => ((MainPageViewModel)p.BindingContext).UsersEmail == "second@start.example");
        Assert.True((await _phone.Get<IAPIService>().GetUserDetails()).TermsAccepted);
        await _phone.SignOut();
    }

    [Fact]
    public async Task CancelAtTheSignInPageStaysOnLoginSignupWithNoError()
    {
        await _phone.SignIn("cancel@start.example", "Cancel Start");
        await _phone.SignOut();

        _phone.NextSignIn = SignInAnswer.Cancel;
        var page = await _phone.WaitFor<LoginSignup>();
        var vm = (LoginSignupViewModel)page.BindingContext;
        await _phone.Tap(page, nameof(LoginSignupViewModel.UserSignInSignUpCommand));
        await Task.Delay(500);

        Assert.Same(page, await _phone.WaitFor<LoginSignup>(p => vm.CanNavigate && !vm.IsBusy));
        Assert.Empty(CommunityToolkit.Maui.Views.Popup.OpenPopups);
    }

    [Fact]
    public async Task ASocialOnlyCountryPicksTheSocialOnlyPolicy()
    {
        await _phone.SignIn("social@start.example", "Social Start");
        await _phone.SignOut();

        var policies = new List<string>();
        var handler = SignInPage.Handler;
        SignInPage.Handler = request =>
        {
            policies.Add(request.Policy);
            return Task.FromResult(SignInAnswer.Cancel);
        };
        try
        {
            await PickCountry("Germany");
            var page = await _phone.WaitFor<LoginSignup>();
            await _phone.Tap(page, nameof(LoginSignupViewModel.UserSignInSignUpCommand));
            await _phone.WaitFor<LoginSignup>(p => policies.Count == 1 && ((LoginSignupViewModel)p.BindingContext).CanNavigate);
            await PickCountry("United Kingdom");
            await _phone.Tap(page, nameof(LoginSignupViewModel.UserSignInSignUpCommand));
            await _phone.WaitFor<LoginSignup>(p => policies.Count == 2 && ((LoginSignupViewModel)p.BindingContext).CanNavigate);
        }
        finally
        {
            SignInPage.Handler = handler;
        }

        Assert.Equal(new[] { "B2C_1_SignUpSignInSocialOnly", "B2C_1_SignUpSignIn" }, policies);
    }

    [Fact]
    public async Task WithoutNetworkThePhoneSaysSoAndPartnersComeBackWithIt()
    {
        await _phone.SignIn("offline@start.example", "Off Line");
        int toasts = UserDialogs.Toasts.Count;

        Android.Net.ConnectivityManager.SetConnected(false);
        try
        {
            await _phone.WaitFor<MainPage>(p => UserDialogs.Toasts.Skip(toasts).Any(t => t.Message == LanguageResources.NoInternetConnectionDetail));
            await _phone.Tap(await _phone.WaitFor<MainPage>(), nameof(MainPageViewModel.RelatedProductsAndServicesCommand));
            var partners = await _phone.WaitFor<PartnersPage>(p => ((PartnersPageViewModel)p.BindingContext).HasNoPartners);
            await _phone.Tap(partners, nameof(PartnersPageViewModel.BackCommand));
        }
        finally
        {
            Android.Net.ConnectivityManager.SetConnected(true);
        }

        await _phone.Tap(await _phone.WaitFor<MainPage>(), nameof(MainPageViewModel.RelatedProductsAndServicesCommand));
        var back = await _phone.WaitFor<PartnersPage>(p => ((PartnersPageViewModel)p.BindingContext).Partners?.Count == 2);
        await _phone.Tap(back, nameof(PartnersPageViewModel.BackCommand));
        await _phone.WaitFor<MainPage>();
    }

    /// <summary>
    /// Need help, change country, on the sign-in page.
    /// </summary>
    private async Task PickCountry(string name)
    {
        await _phone.Tap(await _phone.WaitFor<LoginSignup>(), nameof(LoginSignupViewModel.NeedHelpCommand));
        await _phone.Choose(await _phone.WaitFor<ContextDialog>(), LanguageResources.ChangeCountry);
        var picker = await _phone.WaitFor<DialogCountryPicker>();
        var vm = (DialogCountryPickerViewModel)picker.BindingContext;
        await _phone.Set(picker, nameof(DialogCountryPickerViewModel.SelectedListItem), vm.ListItems.Single(c => c.Name == name));
        await _phone.Tap(picker, nameof(DialogCountryPickerViewModel.OKCommand));
        await _phone.WaitFor<LoginSignup>(p => CommunityToolkit.Maui.Views.Popup.OpenPopups.Count == 0);
    }
}
