using System.Reactive.Linq;
using Akavache;
using FenvoVex.Common.Util;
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
/// Account, delete account, settings pages, privacy and partners: from the settings
/// tab of the main page.
/// </summary>
[Collection("phone")]
public class AccountTests
{
    private readonly Phone _phone;

    public AccountTests(Phone phone)
    {
        _phone = phone;
    }

    private static MainPageViewModel Main(MainPage page) => (MainPageViewModel)page.BindingContext;

    [Fact]
    public async Task EditProfileSavesNameAndCountryAndShowsThemBack()
    {
        var main = await _phone.SignIn("profile@account.example", "Pat Profile");
        await _phone.Tap(main, nameof(MainPageViewModel.EditProfileCommand));
        var edit = await _phone.WaitFor<EditProfilePage>(p => ((EditProfilePageViewModel)p.BindingContext).UserDetails?.Id != null);
        var vm = (EditProfilePageViewModel)edit.BindingContext;

        await MainThread.InvokeOnMainThreadAsync(() => vm.UserDetails.FirstName = "Patricia");
        await _phone.Tap(edit, nameof(EditProfilePageViewModel.ChangeCountryCommand));
        var picker = await _phone.WaitFor<DialogCountryPicker>();
        var countries = (DialogCountryPickerViewModel)picker.BindingContext;
        await _phone.Set(picker, nameof(DialogCountryPickerViewModel.SelectedListItem), countries.ListItems.Single(c => c.Name == "Ireland"));
        await _phone.Tap(picker, nameof(DialogCountryPickerViewModel.OKCommand));
        await _phone.WaitFor<EditProfilePage>(p => vm.CountryToDisplay == "Ireland");
        // Back with the changes unsaved, and Save in the prompt, saves them.
        await _phone.Tap(edit, nameof(EditProfilePageViewModel.NavigateBackToSettingsCommand));
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(), LanguageResources.SaveChanges);

        await _phone.WaitFor<MainPage>(p => Main(p).UsersName == "Patricia Profile");
        Assert.Equal("Patricia", (await _phone.Get<IAPIService>().GetUserDetails()).FirstName);
        await _phone.Tap(main, nameof(MainPageViewModel.EditProfileCommand));
        var again = await _phone.WaitFor<EditProfilePage>(p => ((EditProfilePageViewModel)p.BindingContext).Country?.Name != null);
        Assert.Equal("Ireland", ((EditProfilePageViewModel)again.BindingContext).CountryToDisplay);
        await _phone.Tap(again, nameof(EditProfilePageViewModel.NavigateBackToSettingsCommand));
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task AnEmptyFirstNameIsRefusedAndNothingIsSent()
    {
        var main = await _phone.SignIn("empty@account.example", "Emma Empty");
        await _phone.Tap(main, nameof(MainPageViewModel.EditProfileCommand));
        var edit = await _phone.WaitFor<EditProfilePage>(p => ((EditProfilePageViewModel)p.BindingContext).UserDetails?.Id != null);
        var vm = (EditProfilePageViewModel)edit.BindingContext;

        await MainThread.InvokeOnMainThreadAsync(() => vm.UserDetails.FirstName = "");
        await _phone.Tap(edit, nameof(EditProfilePageViewModel.SaveProfileSettingsCommand));
        await Task.Delay(500);

        Assert.Same(edit, await _phone.WaitFor<EditProfilePage>());
        Assert.NotEmpty(vm.UserDetails.Errors[nameof(User.FirstName)]);
        Assert.Equal("Emma", (await _phone.Get<IAPIService>().GetUserDetails()).FirstName);

        await _phone.Tap(edit, nameof(EditProfilePageViewModel.NavigateBackToSettingsCommand));
        var unsaved = await _phone.WaitFor<MessageDialog>();
        var config = ((MessageDialogViewModel)unsaved.BindingContext).DialogConfig;
        await _phone.Tap(unsaved, nameof(MessageDialogViewModel.ActionSelectedCommand), config.Buttons[0]);
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task ChangePasswordAndPhoneNumberGoThroughTheSignInPage()
    {
        var main = await _phone.SignIn("phone@account.example", "Phil Phone");
        var flows = new List<SignInFlow>();
        var handler = SignInPage.Handler;
        SignInPage.Handler = request =>
        {
            flows.Add(request.Flow);
            return Task.FromResult(new SignInAnswer { PhoneNumber = request.Flow == SignInFlow.ChangePhoneNumber ? "+447700900123" : null });
        };
        try
        {
            await _phone.Tap(main, nameof(MainPageViewModel.ChangePasswordCommand));
            await _phone.WaitFor<MainPage>(p => flows.Count == 1 && Main(p).CanNavigate);
            await _phone.Tap(main, nameof(MainPageViewModel.ChangePhoneNumber));
            await _phone.WaitFor<MainPage>(p => flows.Count == 2 && Main(p).CanNavigate);
        }
        finally
        {
            SignInPage.Handler = handler;
        }

        Assert.Equal(new[] { SignInFlow.ResetPassword, SignInFlow.ChangePhoneNumber }, flows);
        Assert.Equal("+447700900123", (await _phone.Get<IAPIService>().GetUserDetails()).PhoneNumber);
        Assert.Equal("+447700900123", (await Authentication.GetUserFromCache()).PhoneNumber);
    }

    [Fact]
    public async Task SignOutClearsTheKeptUserAndTheCache()
    {
        await _phone.SignIn("signout@account.example", "Sam Signout");
        await _phone.SignOut();

        Assert.Null((await Authentication.GetUserFromCache()).Id);
        await Assert.ThrowsAsync<KeyNotFoundException>(async () => await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs"));
    }

    [Fact]
    public async Task DeleteAccountAsksAndOnlyAYesDeletes()
    {
        var main = await _phone.SignIn("delete@account.example", "Dee Delete");
        await _phone.Tap(main, nameof(MainPageViewModel.DeleteAccountCommand));
        await _phone.Tap(await _phone.WaitFor<DialogDeleteAccount>(), nameof(DialogDeleteAccountViewModel.ButtonTappedCommand), "Button1");
        await _phone.WaitFor<MainPage>();
        Assert.Equal("Dee", (await _phone.Get<IAPIService>().GetUserDetails()).FirstName);

        await _phone.Tap(main, nameof(MainPageViewModel.DeleteAccountCommand));
        await _phone.Tap(await _phone.WaitFor<DialogDeleteAccount>(), nameof(DialogDeleteAccountViewModel.ButtonTappedCommand), "Button2");
        var login = await _phone.WaitFor<LoginSignup>();

        // The server no longer knows the user: signing in again is a sign-up, with the terms to accept.
        _phone.NextSignIn = new SignInAnswer { Email = "delete@account.example", Name = "Dee Delete" };
        await _phone.Tap(login, nameof(LoginSignupViewModel.UserSignInSignUpCommand));
        await _phone.Tap(await _phone.WaitFor<DialogMessageTerms>(), nameof(DialogMessageTermsViewModel.AcceptButtonCommand));
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task TheTemperatureUnitIsKeptAndShownOnTheSettingsTab()
    {
        var main = await _phone.SignIn("unit@account.example", "Una Unit");
        await _phone.Tap(main, nameof(MainPageViewModel.NavigateToTempUnitSelectionCommand));
        var unit = await _phone.WaitFor<TempUnitSelectionPage>();
        await _phone.Tap(unit, nameof(TempUnitSelectionPageViewModel.ActivateFahrenheitCommand));
        await _phone.Tap(unit, nameof(TempUnitSelectionPageViewModel.NavigateBackToSettingsCommand));
        await _phone.WaitFor<MainPage>(p => Main(p).TemperatureUnit == "Fahrenheit °F");

        await _phone.Tap(main, nameof(MainPageViewModel.NavigateToTempUnitSelectionCommand));
        unit = await _phone.WaitFor<TempUnitSelectionPage>(p => ((TempUnitSelectionPageViewModel)p.BindingContext).FahrenheitImage == "ic_small_radial_on");
        await _phone.Tap(unit, nameof(TempUnitSelectionPageViewModel.ActivateCelsiusCommand));
        await _phone.Tap(unit, nameof(TempUnitSelectionPageViewModel.NavigateBackToSettingsCommand));
        await _phone.WaitFor<MainPage>(p => Main(p).TemperatureUnit == "Celsius °C");
    }

    [Fact]
    public async Task InfoPageShowsTheVersionAndTheServersFeatureToggles()
    {
        var main = await _phone.SignIn("info@account.example", "Ivo Info");
        await _phone.Tap(main, nameof(MainPageViewModel.NavigateToInfoCommand));
        var info = await _phone.WaitFor<InfoPage>(p => ((InfoPageViewModel)p.BindingContext).FeatureToggles.Count > 0);
        var vm = (InfoPageViewModel)info.BindingContext;

        Assert.StartsWith("v " + AppInfo.VersionString, vm.VersionNumber);
        Assert.Equal(new[] { "EnergyReports", "HeatingProfiles", "Partners" }, vm.FeatureToggles.Select(t => t.Name));
        for (int i = 0; i < 5; i++)
            await _phone.Tap(info, nameof(InfoPageViewModel.FeatureTogglesCommand));
        Assert.True(vm.ShowHiddenFeatures);

        await _phone.Tap(info, nameof(InfoPageViewModel.NavigateBackToSettingsCommand));
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task HelpOpensItsLinksAndInfoCardsPageThrough()
    {
        var main = await _phone.SignIn("help@account.example", "Hal Help");
        await _phone.Tap(main, nameof(MainPageViewModel.NavigateToHelpCommand));
        var help = await _phone.WaitFor<HelpPage>();
        var opened = await _phone.Opened(async () =>
        {
            await _phone.Tap(help, nameof(HelpPageViewModel.FAQCommand));
            await _phone.Tap(help, nameof(HelpPageViewModel.TutorialsCommand));
            await _phone.Tap(help, nameof(HelpPageViewModel.ContactCommand));
        });
        Assert.Equal(3, opened.Distinct().Count());
        await _phone.Tap(help, nameof(HelpPageViewModel.NavigateBackToSettingsCommand));
        await _phone.SignOut();

        // The introduction cards, from the sign-in page: next through each card, done on the last.
        await _phone.Tap(await _phone.WaitFor<LoginSignup>(), nameof(LoginSignupViewModel.InfoCardsCommand));
        var cards = await _phone.WaitFor<InfoCardPage>();
        var vm = (InfoCardPageViewModel)cards.BindingContext;
        for (int i = 1; i < vm.InfoCards.Count; i++)
        {
            await _phone.Tap(cards, nameof(InfoCardPageViewModel.NextCommand));
            Assert.Equal(i, vm.Position);
        }
        await _phone.Tap(cards, nameof(InfoCardPageViewModel.NextCommand));
        await _phone.WaitFor<LoginSignup>();
    }

    [Fact]
    public async Task PrivacyOpensItsAddressesAndSavesThePreferences()
    {
        var main = await _phone.SignIn("privacy@account.example", "Pia Privacy");
        await _phone.Tap(main, nameof(MainPageViewModel.PrivacyAndTermsCommand));
        var privacy = await _phone.WaitFor<PrivacyTerms>(p => ((PrivacyTermsViewModel)p.BindingContext).UserDetails?.Id != null);
        var vm = (PrivacyTermsViewModel)privacy.BindingContext;
        var opened = await _phone.Opened(async () =>
        {
            await _phone.Tap(privacy, nameof(PrivacyTermsViewModel.PrivacyPolicyCommand));
            await _phone.Tap(privacy, nameof(PrivacyTermsViewModel.TermsAndConditionsCommand));
            await _phone.Tap(privacy, nameof(PrivacyTermsViewModel.CookiePolicyCommand));
        });
        Assert.Equal(3, opened.Distinct().Count());

        await MainThread.InvokeOnMainThreadAsync(() => vm.UserDetails.AgreedToMarketing = true);
        await _phone.Tap(privacy, nameof(PrivacyTermsViewModel.NavigateBackToSettingsCommand));
        await _phone.WaitFor<MainPage>();

        Assert.True((await _phone.Get<IAPIService>().GetUserDetails()).AgreedToMarketing);
    }

    [Fact]
    public async Task PartnersListTheServersPartnersAndADetailOpensItsLink()
    {
        var main = await _phone.SignIn("partners@account.example", "Pam Partner");
        await _phone.Tap(main, nameof(MainPageViewModel.RelatedProductsAndServicesCommand));
        var list = await _phone.WaitFor<PartnersPage>(p => ((PartnersPageViewModel)p.BindingContext).Partners?.Count > 0);
        var partners = ((PartnersPageViewModel)list.BindingContext).Partners;
        Assert.Equal(new[] { "Green Tariffs", "Solar Partners" }, partners.Select(p => p.DisplayName));

        await _phone.Tap(list, nameof(PartnersPageViewModel.PartnerSelectedCommand), partners[1]);
        var detail = await _phone.WaitFor<PartnersDetailPage>();
        var opened = await _phone.Opened(() => _phone.Tap(detail, nameof(PartnersDetailPageViewModel.LinkTappedCommand)));
        Assert.Equal(new[] { partners[1].LinkValue }, opened);

        await _phone.Tap(detail, nameof(PartnersDetailPageViewModel.BackCommand));
        await _phone.Tap(await _phone.WaitFor<PartnersPage>(), nameof(PartnersPageViewModel.BackCommand));
        await _phone.WaitFor<MainPage>();
    }
}
