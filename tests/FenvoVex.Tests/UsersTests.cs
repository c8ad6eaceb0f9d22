using System.Text.Json;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.ViewModels;
using FenvoVex.ViewModels.Dialogs;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using Xunit;

namespace FenvoVex.Tests;

/// <summary>
/// Hub users, transfer ownership, service mode, notifications and invitations,
/// push registration. An owner and, per test, an invitee of their own; hubs 0A1B2C3D4E11, 12 and 20.
/// </summary>
[Collection("phone")]
public class UsersTests
{
    private const string Owner = "owner@users.example";
    private const string Home = "0A1B2C3D4E11";
    private const string Cabin = "0A1B2C3D4E12";
    private const string Shed = "0A1B2C3D4E20";
    private static readonly Dictionary<string, (string Code, string Name)> Hubs = new()
    {
        [Home] = ("717021", "Home"), [Cabin] = ("854932", "Cabin"), [Shed] = ("158220", "Shed"),
    };
    private readonly Phone _phone;

    public UsersTests(Phone phone)
    {
        _phone = phone;
    }

    private IAPIService Api => _phone.Get<IAPIService>();

    [Fact]
    public async Task UsersPageListsTheOwnerAndTheInvitationSentToTwoHubs()
    {
        var main = await OwnerWith(Home, Cabin);
        await Invite(main, "ivy.list@users.example", Home, Cabin);
        await _phone.WaitFor<MainPage>();

        var pending = (await Api.GetAllUsersForHubs()).Where(u => u.IsPendingInvitation && u.Email == "ivy.list@users.example");
        Assert.Equal([Home, Cabin], pending.Select(u => u.HubId).Order());

        var (page, vm) = await UsersPage(main, Home);
        await _phone.WaitFor<UsersPage>(_ => vm.HubUsers?.SingleOrDefault()?.Count == 2);
        var users = vm.HubUsers.Single();
        Assert.Equal("Home", users.Key);
        Assert.Equal([(Owner, LanguageResources.Owner, false), ("ivy.list@users.example", LanguageResources.InvitationSent, true)],
            users.Select(u => (u.Email, u.RoleType, u.CanDelete)));
    }

    [Fact]
    public async Task RemovingAUserAsksFirstThenTakesTheirAccessAway()
    {
        var main = await OwnerWith(Home);
        main = await Member("ivy.remove@users.example", Home);
        var (page, vm) = await UsersPage(main, Home);
        await _phone.WaitFor<UsersPage>(_ => vm.HubUsers?.SingleOrDefault()?.Count == 2);
        var ivy = vm.HubUsers.Single().Single(u => u.Email == "ivy.remove@users.example");
        Assert.True(ivy.CanDelete);

        await _phone.Tap(page, nameof(UsersPageViewModel.DeleteUserCommand), ivy);
        await _phone.Tap(await _phone.WaitFor<DialogDeleteUser>(), nameof(DialogDeleteUserViewModel.CancelCommand));
        await _phone.WaitFor<UsersPage>(_ => vm.CanNavigate);
        Assert.Contains(await Api.GetAllUsersForHubs(), u => u.HubId == Home && u.UserId == ivy.UserId);

        await _phone.Tap(page, nameof(UsersPageViewModel.DeleteUserCommand), ivy);
        await _phone.Tap(await _phone.WaitFor<DialogDeleteUser>(), nameof(DialogDeleteUserViewModel.RemoveAccessCommand));
        await _phone.WaitFor<UsersPage>(_ => vm.HubUsers.SelectMany(g => g).All(u => u.UserId != ivy.UserId));
        Assert.DoesNotContain(await Api.GetAllUsersForHubs(), u => u.HubId == Home && u.UserId == ivy.UserId);
    }

    [Fact]
    public async Task AnInvalidEmailIsRefusedAndNoInvitationIsMade()
    {
        var main = await OwnerWith(Home);
        await Invite(main, "not-an-email", Home);

        var dialog = await _phone.WaitFor<MessageDialog>();
        Assert.Equal(LanguageResources.CouldNotInviteUser, ((MessageDialogViewModel)dialog.BindingContext).DialogConfig.Title);
        Assert.DoesNotContain(await Api.GetAllUsersForHubs(), u => u.HubId == Home && u.IsPendingInvitation);
        await Answer(dialog, 0);
    }

    [Fact]
    public async Task TransferringOwnershipMakesTheUserTheOwnerAndTakesOwnerActionsAway()
    {
        await OwnerWith(Home);
        var main = await Member("ivy.owner@users.example", Home);
        var settings = await Settings(main, Home);
        await _phone.Tap(settings, nameof(HubSettingsPageViewModel.NavigateToTransferOwnershipCommand));
        var page = await _phone.WaitFor<TransferOwnershipPage>();
        var vm = (TransferOwnershipPageViewModel)page.BindingContext;
        await _phone.WaitFor<TransferOwnershipPage>(_ => vm.HubUsers?.Count == 1);
        var ivy = vm.HubUsers.Single();
        Assert.Equal("ivy.owner@users.example", ivy.Email);

        await _phone.Tap(page, nameof(TransferOwnershipPageViewModel.UserSelectedCommand), ivy);
        await _phone.Tap(await _phone.WaitFor<DialogTransferOwnership>(), nameof(DialogTransferOwnershipViewModel.TransferOwnershipCommand));
        var success = await _phone.WaitFor<TransferOwnershipSuccess>();
        Assert.Equal(string.Format(LanguageResources.TransferOwnershipCompleteDetail, ivy.FullName), ((TransferOwnershipSuccessViewModel)success.BindingContext).DetailedMessage);
        var roles = (await Api.GetAllUsersForHubs()).Where(u => u.HubId == Home).ToDictionary(u => u.Email, u => u.RoleName);
        Assert.Equal(("Primary", "Secondary"), (roles["ivy.owner@users.example"], roles[Owner]));

        await _phone.Tap(success, nameof(TransferOwnershipSuccessViewModel.CloseCommand));
        var back = await _phone.WaitFor<HubSettingsPage>(p => !((HubSettingsPageViewModel)p.BindingContext).IsPrimaryUser);
        Assert.False(((HubSettingsPageViewModel)back.BindingContext).IsServiceOrPrimaryUser);
    }

    [Fact]
    public async Task ServiceModeIssuesAPinToShareRefreshesItAndSwitchesOff()
    {
        var main = await OwnerWith(Cabin);
        await _phone.Tap(await Settings(main, Cabin), nameof(HubSettingsPageViewModel.NavigateToServiceModeCommand));
        var page = await _phone.WaitFor<ServiceMode>();
        var vm = (ServiceModeViewModel)page.BindingContext;
        Assert.Equal(LanguageResources.ServiceModeIsDisabled, vm.SwitchTitle);

        await _phone.Tap(page, nameof(ServiceModeViewModel.ToggleServiceModeCommand), true);
        await _phone.WaitFor<ServiceMode>(_ => vm.HubServiceMode?.IsEnabled == true && vm.CanNavigate);
        var pin = vm.HubServiceMode.SecurityCode;
        Assert.Equal(pin, (await Api.GetServiceModeStatus(new HubParameter { HubId = Cabin })).SecurityCode);
        Assert.Equal((LanguageResources.ServiceModeIsEnabled, LanguageResources.ThisCodeWillBeValidFor24HoursFromFirstEnabled), (vm.SwitchTitle, vm.SwitchSubtitle));
        Assert.Contains(string.Format(LanguageResources.HubAccessCodeShared, Cabin, pin),
            await _phone.Printed(() => _phone.Tap(page, nameof(ServiceModeViewModel.ShareCommand))));

        await _phone.Tap(page, nameof(ServiceModeViewModel.RefreshCommand));
        await _phone.WaitFor<ServiceMode>(_ => vm.HubServiceMode.SecurityCode != pin && vm.CanNavigate);
        Assert.Equal(vm.HubServiceMode.SecurityCode, (await Api.GetServiceModeStatus(new HubParameter { HubId = Cabin })).SecurityCode);

        await _phone.Tap(page, nameof(ServiceModeViewModel.ToggleServiceModeCommand), false);
        await _phone.WaitFor<ServiceMode>(_ => !vm.HubServiceMode.IsEnabled && vm.CanNavigate);
        Assert.False((await Api.GetServiceModeStatus(new HubParameter { HubId = Cabin })).IsEnabled);
        Assert.Equal(LanguageResources.ServiceModeIsDisabled, vm.SwitchTitle);
    }

    [Fact]
    public async Task InvitationsShowNewestFirstUnreadAndAreAcceptedOrDeclined()
    {
        var main = await OwnerWith(Home, Cabin);
        await Api.InviteUserToMultipleHubs(new MultiHubInvitation { EmailAddress = "ivy.invite@users.example", HubIds = [Home] });
        await Api.InviteUserToMultipleHubs(new MultiHubInvitation { EmailAddress = "ivy.invite@users.example", HubIds = [Cabin] });
        main = await _phone.SignIn("ivy.invite@users.example", "Ivy Invite");
        var vm = (MainPageViewModel)main.BindingContext;
        await Loaded(vm, 2);
        Assert.Equal(["Cabin", "Home"], vm.Notifications.Select(n => n.HubName));
        Assert.All(vm.Notifications, n => Assert.False(n.IsRead));
        Assert.Equal($"2 {LanguageResources.NewNotifications}", vm.NewNotifications);
        Assert.True(vm.HasUnreadNotifications);
        Assert.NotEmpty(vm.UnreadBadgeText);

        var cabin = vm.Notifications[0];
        await _phone.Tap(main, nameof(MainPageViewModel.NotificationSelectedCommand), cabin);
        var dialog = await _phone.WaitFor<DialogNotification>();
        Assert.True(((DialogNotificationViewModel)dialog.BindingContext).ShowInvitationButtons);
        await _phone.WaitFor<DialogNotification>(_ => vm.NewNotifications == $"1 {LanguageResources.NewNotifications}");
        Assert.True((await Api.GetNotifications()).Single(n => n.Id == cabin.Id).IsRead);
        await _phone.Tap(dialog, nameof(DialogNotificationViewModel.InvitationButtonTappedCommand), "Reject");
        await _phone.WaitFor<MainPage>(_ => vm.Notifications.Count == 1);

        await _phone.Tap(main, nameof(MainPageViewModel.NotificationSelectedCommand), vm.Notifications[0]);
        await _phone.Tap(await _phone.WaitFor<DialogNotification>(), nameof(DialogNotificationViewModel.InvitationButtonTappedCommand), "Accept");
        var access = await _phone.WaitFor<MessageDialog>();
        Assert.Equal(LanguageResources.HubAccess, ((MessageDialogViewModel)access.BindingContext).DialogConfig.Title);
        await Answer(access, 0);
        await _phone.WaitFor<MainPage>(_ => vm.Notifications.Count == 0 && !vm.HasUnreadNotifications);
        Assert.Equal([Home], (await Api.GetHubs()).Select(h => h.HubId));
        Assert.Empty(await Api.GetNotifications());
    }

    [Fact]
    public async Task NotificationsAreDeletedOneByOneOrAllSelected()
    {
        await OwnerWith(Home, Cabin, Shed);
        await Api.InviteUserToMultipleHubs(new MultiHubInvitation { EmailAddress = "ivy.delete@users.example", HubIds = [Home, Cabin, Shed] });
        var main = await _phone.SignIn("ivy.delete@users.example", "Ivy Delete");
        var vm = (MainPageViewModel)main.BindingContext;
        await Loaded(vm, 3);

        var one = vm.Notifications[1];
        await _phone.Tap(main, nameof(MainPageViewModel.NotificationOptionsCommand), one);
        await _phone.Choose(await _phone.WaitFor<ContextDialog>(), LanguageResources.DeleteNotification);
        await _phone.WaitFor<MainPage>(_ => vm.Notifications.Count == 2);
        Assert.DoesNotContain(await Api.GetNotifications(), n => n.Id == one.Id);

        await _phone.Tap(main, nameof(MainPageViewModel.EnterDeleteModeCommand));
        await _phone.WaitFor<MainPage>(_ => vm.InDeleteMode);
        await _phone.Tap(main, nameof(MainPageViewModel.SelectAllCommand));
        Assert.Equal($"2 {LanguageResources.SelectedNotifications}", vm.NotificationsSelected);
        await _phone.Tap(main, nameof(MainPageViewModel.DeleteAllSelectedCommand));
        var confirm = await _phone.WaitFor<MessageDialog>();
        Assert.Equal(LanguageResources.DeleteNotifications, ((MessageDialogViewModel)confirm.BindingContext).DialogConfig.Title);
        await Answer(confirm, 1);
        await _phone.WaitFor<MainPage>(_ => vm.Notifications.Count == 0 && !vm.InDeleteMode);
        await Until(async () => (await Api.GetNotifications()).Count == 0);
    }

    [Fact]
    public async Task SignInRegistersThePushTokenWithTheServerAndSignOutUnregistersIt()
    {
        await _phone.Home();
        await _phone.SignIn("push@users.example", "Pia Push");
        string handle = null;
        await Until(() => Task.FromResult(!string.IsNullOrEmpty(handle = Preferences.Get("PnsHandle", string.Empty))));
        var user = await Api.GetUserDetails();
        await Until(() => Task.FromResult(PushRegistrations().Any(r => r.Handle == handle && r.UserId == user.Id)));

        await _phone.SignOut();
        await Until(() => Task.FromResult(PushRegistrations().All(r => r.Handle != handle)));
        Assert.Equal(string.Empty, Preferences.Get("PnsHandle", string.Empty));
    }

    /// <summary>
    /// Signs the owner in (from the main page) and gives them the hubs afresh, as the add-hub and hub
    /// settings pages send it: taken over from whoever has it, deleted (no users, no invitations), added.
    /// </summary>
    private async Task<MainPage> OwnerWith(params string[] hubIds)
    {
        await _phone.Home();
        var main = await _phone.SignIn(Owner, "Olivia Owner");
        foreach (var id in hubIds)
        {
            var request = new AddHubRequest
            {
                HubDetails = new Hub { HubId = id, SecurityCode = Hubs[id].Code, FriendlyName = Hubs[id].Name, TimeZoneName = "GMT Standard Time" },
                TakeOwnershipFromCurrentPrimaryUser = true,
            };
            await Api.RegisterNewHub(request);
            await Api.RemoveHub(new HubParameter { HubId = id });
            Assert.Equal((int)RegisterNewHubResultCodes.Successful, (await Api.RegisterNewHub(request)).ResultCode);
        }
        var vm = (MainPageViewModel)main.BindingContext;
        await _phone.Tap(main, nameof(MainPageViewModel.RefreshHubsCommand));
        await _phone.WaitFor<MainPage>(_ => hubIds.All(id => vm.Hubs?.Any(h => h.HubId == id && h.RoleName == "Primary") == true));
        return main;
    }

    /// <summary>The owner invites the user to the hubs, the user accepts, the owner signs back in.</summary>
    private async Task<MainPage> Member(string email, params string[] hubIds)
    {
        await Api.InviteUserToMultipleHubs(new MultiHubInvitation { EmailAddress = email, HubIds = [.. hubIds] });
        await _phone.SignIn(email, "Ivy Member");
        var user = await Api.GetUserDetails();
        foreach (var id in hubIds)
            Assert.Equal(1, await Api.RespondToHubInvite(new HubInvitationResponse { HubId = id, SecondaryUserId = user.Id, InvitationAccepted = true }));
        return await _phone.SignIn(Owner, "Olivia Owner");
    }

    /// <summary>Invites through the users tab's add-user page: hubs ticked, email typed in the entry dialog.</summary>
    private async Task Invite(MainPage main, string email, params string[] hubIds)
    {
        await _phone.Tap(main, nameof(MainPageViewModel.NavigateToAddUserCommand));
        var page = await _phone.WaitFor<AddUserToHub>();
        var vm = (AddUserToHubViewModel)page.BindingContext;
        await _phone.WaitFor<AddUserToHub>(_ => vm.Hubs?.Count > 0);
        foreach (var id in hubIds)
            await _phone.Tap(page, nameof(AddUserToHubViewModel.HubSelectedCommand), vm.Hubs.Single(h => h.HubId == id));
        await _phone.Tap(page, nameof(AddUserToHubViewModel.NextCommand));
        var entry = await _phone.WaitFor<EntryDialog>();
        await _phone.Set(entry, nameof(EntryDialogViewModel.Text), email);
        await _phone.Tap(entry, nameof(EntryDialogViewModel.OkCommand));
    }

    private async Task<HubSettingsPage> Settings(MainPage main, string hubId)
    {
        var vm = (MainPageViewModel)main.BindingContext;
        await _phone.WaitFor<MainPage>(_ => vm.Hubs?.Any(h => h.HubId == hubId) == true);
        await _phone.Tap(main, nameof(MainPageViewModel.OpenHubSettingsCommand), vm.Hubs.Single(h => h.HubId == hubId));
        return await _phone.WaitFor<HubSettingsPage>(p => ((HubSettingsPageViewModel)p.BindingContext).SelectedHub?.HubId == hubId);
    }

    private async Task<(UsersPage, UsersPageViewModel)> UsersPage(MainPage main, string hubId)
    {
        await _phone.Tap(await Settings(main, hubId), nameof(HubSettingsPageViewModel.NavigateToHubUsersCommand));
        var page = await _phone.WaitFor<UsersPage>();
        return (page, (UsersPageViewModel)page.BindingContext);
    }

    /// <summary>
    /// Waits until the tab shows the notifications and the loads started by the sign-in are over (each
    /// load puts a new list on the tab).
    /// </summary>
    private async Task Loaded(MainPageViewModel vm, int count)
    {
        object list;
        do
        {
            await _phone.WaitFor<MainPage>(_ => vm.Notifications?.Count == count);
            list = vm.Notifications;
            await Task.Delay(1000);
        }
        while (list != vm.Notifications);
    }

    private Task Answer(Element dialog, int button) => _phone.Tap(dialog, nameof(MessageDialogViewModel.ActionSelectedCommand),
        ((MessageDialogViewModel)dialog.BindingContext).DialogConfig.Buttons[button]);

    private static async Task Until(Func<Task<bool>> condition)
    {
        for (int i = 0; !await condition(); i++)
        {
            Assert.True(i < 100, "the condition did not come true");
            await Task.Delay(100);
        }
    }

    /// <summary>The push registrations in the replacement server's state file (beside the phone's folder).</summary>
    private static List<(string Handle, string UserId)> PushRegistrations()
    {
        var file = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("FENVOVEX_DEVICE_DIR")), "state.json");
        using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        using var state = JsonDocument.Parse(stream);
        return state.RootElement.GetProperty("PushRegistrations").EnumerateArray()
            .Select(r => (r.GetProperty("PnsHandle").GetString(), r.GetProperty("UserId").GetString())).ToList();
    }
}
