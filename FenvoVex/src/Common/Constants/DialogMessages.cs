/*
 * Holds a fixed catalogue of ready-made popup descriptions for error and notice cases in the hub,
 * appliance, zone, profile, schedule, user, login, Bluetooth and service-mode flows. Each case is
 * a private DialogConfig field set up by an object initializer with a localized Title and Detail
 * from LanguageResources, an image key and a list of buttons. A public get-only property hands
 * that field's value to callers. There are no methods and no logic. Every value is set when a
 * DialogMessages instance is constructed, and a caller picks a property and passes the result on
 * to whatever displays dialogs.
 */
using FenvoVex.Model.Common;
using FenvoVex.Resx;

namespace FenvoVex.Common.Constants
{
    /// <summary>
    /// The class is not static and every field below is an instance field, so each construction
    /// runs all of the field initializers and reads every resource string at that moment. The text
    /// therefore matches what LanguageResources returned at construction, and a later change in
    /// those values is seen only by a new instance. To add a case, add a field with an initializer
    /// and a property whose getter returns that field. No initializer reads another field, so their
    /// order does not affect the result.
    /// </summary>
    public class DialogMessages
    {
        /// <summary>
        /// add hub with invalid Hub ID, Id is of an appliance
        /// </summary>
        public DialogConfig AddHub_InvaidHubID_IDIsAnApplianceID { get { return _addHub_InvaidHubID_IDIsAnApplianceID; } }
        /// <summary>
        /// Shares the InvalidID title with the appliance-ID-is-a-hub-ID case further down, so the
        /// two popups differ only in Detail, and editing that title resource changes both. The
        /// image key gr_pop_error is the one most of these dialogs use.
        /// </summary>
        DialogConfig _addHub_InvaidHubID_IDIsAnApplianceID = new()
        {
            Title = LanguageResources.InvalidID,
            Detail = LanguageResources.InvalidHubIDDetailIDIsApplianceID,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        /// add hub issue due to the hub already being DSM controlled
        /// </summary>
        public DialogConfig AddHub_HubIsDsmControlledWithName { get { return _addHub_HubIsDsmControlledWithName; } }
        /// <summary>
        /// Uses the CannotAddHub title, which only this case and the next one use. The other
        /// add-hub failures use CouldNotAddHub instead, so editing either resource touches a
        /// different set of popups.
        /// </summary>
        DialogConfig _addHub_HubIsDsmControlledWithName = new()
        {
            Title = LanguageResources.CannotAddHub,
            Detail = LanguageResources.HubIsControlledByNamedDsmProvider,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// add hub issue due to the hub already being DSM controlled
        /// </summary>
        public DialogConfig AddHub_HubIsDsmControlled { get { return _addHub_HubIsDsmControlled; } }
        /// <summary>
        /// Matches the case above in title, image and button and differs only in using
        /// HubIsControlledByDsmProvider as Detail. Nothing here chooses between the two; the caller
        /// does, by reading one property or the other.
        /// </summary>
        DialogConfig _addHub_HubIsDsmControlled = new()
        {
            Title = LanguageResources.CannotAddHub,
            Detail = LanguageResources.HubIsControlledByDsmProvider,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };        

        /// <summary>
        /// add appliance with invalid appliance ID, ID is of a hub
        /// </summary>
        public DialogConfig AddAppliance_InvaidApplianceID_IDIsAHubID { get { return _addAppliance_InvaidApplianceID_IDIsAHubID; } }
        /// <summary>
        /// Mirrors the first hub case, with the same InvalidID title, error image and OK button.
        /// Only Detail changes, to InvalidApplianceIDDetailIDIsHubID, so any layout change has to
        /// be made in both.
        /// </summary>
        DialogConfig _addAppliance_InvaidApplianceID_IDIsAHubID = new()
        {
            Title = LanguageResources.InvalidID,
            Detail = LanguageResources.InvalidApplianceIDDetailIDIsHubID,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// could not update schedule
        /// </summary>
        public DialogConfig CouldNotUpdateSchedule { get { return _couldNotUpdateSchedule; } }
        /// <summary>
        /// Shares the CouldNotUpdateSchedule title with CouldNotUpdateSchedule_DayMissingSchedule
        /// near the end, which uses AllDaysMustHaveOneScheduleDetail as Detail. That one title
        /// resource therefore feeds both schedule-save popups.
        /// </summary>
        DialogConfig _couldNotUpdateSchedule = new()
        {
            Title = LanguageResources.CouldNotUpdateSchedule,
            Detail = LanguageResources.SomethingWentWrongUpdatingSchedule,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error logging in - no browser available
        /// </summary>
        public DialogConfig ErrorLoggingInNoSystemBrowser { get { return _errorLoggingInNoSystemBrowser; } }
        /// <summary>
        /// Shares the CouldNotLogIn title with the general login failure further down, so only the
        /// Detail resource, BrowserWithCustomTabsMissing, tells the two apart for the user.
        /// </summary>
        DialogConfig _errorLoggingInNoSystemBrowser = new()
        {
            Title = LanguageResources.CouldNotLogIn,
            Detail = LanguageResources.BrowserWithCustomTabsMissing,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// profile name already exists
        /// </summary>
        public DialogConfig ProfileNameAlreadyExists { get { return _profileNameAlreadyExists; } }
        /// <summary>
        /// Title and Detail come from a pair of resources that no other dialog here uses, so
        /// editing them changes only this popup. The layout is the common one: error image and a
        /// single primary OK button.
        /// </summary>
        DialogConfig _profileNameAlreadyExists = new()
        {
            Title = LanguageResources.ProfileNameAlreadyExistsTitle,
            Detail = LanguageResources.ProfileNameAlreadyExistsDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };
        
        /// <summary>
        /// could not rename profile
        /// </summary>
        public DialogConfig CouldNotRenameProfile { get { return _couldNotRenameProfile; } }
        /// <summary>
        /// Begins the profile-failure group (rename, update, create, delete). Each pairs its own
        /// CouldNot… title with a SomethingWentWrong… detail and an OK button, so none of them
        /// share text.
        /// </summary>
        DialogConfig _couldNotRenameProfile = new()
        {
            Title = LanguageResources.CouldNotRenameProfile,
            Detail = LanguageResources.SomethingWentWrongRenamingProfile,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// could not update profile
        /// </summary>
        public DialogConfig CouldNotUpdateProfile { get { return _couldNotUpdateProfile; } }
        /// <summary>
        /// Separate from EditProfile_ErrorOccurredEditingProfile further down, which reads the
        /// CouldNotEditYourProfile resources and sets no image. The two are not interchangeable
        /// even though their names are close.
        /// </summary>
        DialogConfig _couldNotUpdateProfile = new()
        {
            Title = LanguageResources.CouldNotUpdateProfile,
            Detail = LanguageResources.SomethingWentWrongUpdatingProfile,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };
        
        /// <summary>
        /// could not create profile
        /// </summary>
        public DialogConfig CouldNotCreateProfile { get { return _couldNotCreateProfile; } }
        /// <summary>
        /// The button here is labelled OK, while the add-hub, add-zone and add-appliance failures
        /// label theirs TryAgain. Only the label differs: both kinds set nothing but Text and
        /// ButtonStyle on the button.
        /// </summary>
        DialogConfig _couldNotCreateProfile = new()
        {
            Title = LanguageResources.CouldNotCreateProfile,
            Detail = LanguageResources.SomethingWentWrongCreatingProfile,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// could not load schedule when editing a profile
        /// </summary>
        public DialogConfig CouldNotLoadSchedule { get { return _couldNotLoadSchedule; } }
        /// <summary>
        /// Detail reads CouldNotLoadSchedulePopupDetail rather than a SomethingWentWrong… resource.
        /// The CouldNotLoadSchedule title is used by no other dialog here.
        /// </summary>
        DialogConfig _couldNotLoadSchedule = new()
        {
            Title = LanguageResources.CouldNotLoadSchedule,
            Detail = LanguageResources.CouldNotLoadSchedulePopupDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// could not delete profile
        /// </summary>
        public DialogConfig CouldNotDeleteProfile { get { return _couldNotDeleteProfile; } }
        /// <summary>
        /// Same structure as the other profile failures: a unique title and detail pair,
        /// gr_pop_error and one primary OK button. A change to this popup's wording affects nothing
        /// else.
        /// </summary>
        DialogConfig _couldNotDeleteProfile = new()
        {
            Title = LanguageResources.CouldNotDeleteProfile,
            Detail = LanguageResources.SomethingWentWrongDeletingProfile,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when transferring ownership of a hub
        /// </summary>
        public DialogConfig ErrorOccurredTransferringOwnership { get { return _errorOccurredTransferringOwnership; } }
        /// <summary>
        /// Ownership transfer has its own title and detail resources. The detail resource name ends
        /// in Detail, unlike most of its SomethingWentWrong… neighbours, which matters when
        /// searching the resource file.
        /// </summary>
        DialogConfig _errorOccurredTransferringOwnership = new()
        {
            Title = LanguageResources.CouldNotTransferOwnership,
            Detail = LanguageResources.SomethingWentWrongTransferringOwnershipDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// could not copy the schedule to selected appliances or zones
        /// </summary>
        public DialogConfig CouldNotCopySchedule { get { return _couldNotCopySchedule; } }
        /// <summary>
        /// Built like CouldNotApplyProfile just below: a unique title and a Detail resource about
        /// the selected appliances. Editing one does not change the other.
        /// </summary>
        DialogConfig _couldNotCopySchedule = new()
        {
            Title = LanguageResources.CouldNotCopySchedule,
            Detail = LanguageResources.CouldNotCopyScheduleToSelectedAppliances,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// could not apply profile to individual appliances
        /// </summary>
        public DialogConfig CouldNotApplyProfile { get { return _couldNotApplyProfile; } }
        /// <summary>
        /// Layout is identical to the copy-schedule case above; only the two resource keys differ,
        /// so the caller's choice of property is what decides which message appears.
        /// </summary>
        DialogConfig _couldNotApplyProfile = new()
        {
            Title = LanguageResources.CouldNotApplyProfile,
            Detail = LanguageResources.CouldNotApplyProfileToSelectedAppliances,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// no timer mode selected when editing a profile
        /// </summary>
        public DialogConfig AddProfile_NoTimerModeSelected { get { return _addProfile_NoTimerModeSelected; } }
        /// <summary>
        /// The button is labelled TryAgain rather than OK, but only its text and style are set. Any
        /// retry or return to the editor has to come from the code that shows this dialog.
        /// </summary>
        DialogConfig _addProfile_NoTimerModeSelected = new()
        {
            Title = LanguageResources.NoTimerModeSelected,
            Detail = LanguageResources.NoTimerModeSelectedDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// end time must be later than start time
        /// </summary>
        public DialogConfig EndTimeMustBeLaterThanTheStartTime { get { return _endTimeMustBeLaterThanTheStartTime; } }
        /// <summary>
        /// Shares the InvalidPeriod title with the next case, so both period problems show the same
        /// heading and differ only in Detail.
        /// </summary>
        DialogConfig _endTimeMustBeLaterThanTheStartTime = new()
        {
            Title = LanguageResources.InvalidPeriod,
            Detail = LanguageResources.EndTimeMustBeLaterThanTheStartTime,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// period already exists for selected time range
        /// </summary>
        public DialogConfig PeriodAlreadyExistsForSelectedTimeRange { get { return _periodAlreadyExistsForSelectedTimeRange; } }
        /// <summary>
        /// Uses the same InvalidPeriod title, image and OK button as the end-time case above; only
        /// TimePeriodAlreadyExists differs.
        /// </summary>
        DialogConfig _periodAlreadyExistsForSelectedTimeRange = new()
        {
            Title = LanguageResources.InvalidPeriod,
            Detail = LanguageResources.TimePeriodAlreadyExists,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when editing a profile
        /// </summary>
        public DialogConfig EditProfile_ErrorOccurredEditingProfile { get { return _editProfile_ErrorOccurredEditingProfile; } }
        /// <summary>
        /// Sets no Image, unlike most dialogs here, so it keeps whatever default DialogConfig gives
        /// that property instead of gr_pop_error. Title and Detail come from the
        /// CouldNotEditYourProfile / SomethingWentWrongEditingYourProfile pair.
        /// </summary>
        DialogConfig _editProfile_ErrorOccurredEditingProfile = new()
        {
            Title = LanguageResources.CouldNotEditYourProfile,
            Detail = LanguageResources.SomethingWentWrongEditingYourProfile,
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when updating marketing preferences when editing your profile
        /// </summary>
        public DialogConfig EditProfile_ErrorOccurredUpdatingMarketingPreferences { get { return _editProfile_ErrorOccurredUpdatingMarketingPreferences; } }
        /// <summary>
        /// Uses its own marketing-preferences title and detail pair with the standard error image
        /// and OK button. Only this dialog reads those two resources.
        /// </summary>
        DialogConfig _editProfile_ErrorOccurredUpdatingMarketingPreferences = new()
        {
            Title = LanguageResources.CouldNotUpdateMarketingPreferences,
            Detail = LanguageResources.CouldNotUpdateMarketingPreferencesDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// user already has access and can't be invited to another hub
        /// </summary>
        public DialogConfig AddUser_YouAlreadyHaveAccess { get { return _addUser_YouAlreadyHaveAccess; } }
        /// <summary>
        /// Reads the YouAlreadyHaveAccess pair. This is distinct from UserAlreadyHasAccess and
        /// AlreadyHaveAccessTitle further down, so three different resource pairs carry similar
        /// wording and must be chosen by property, not by text.
        /// </summary>
        DialogConfig _addUser_YouAlreadyHaveAccess = new()
        {
            Title = LanguageResources.YouAlreadyHaveAccess,
            Detail = LanguageResources.YouAlreadyHaveAccessDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// added user with no account ID`
        /// </summary>
        public DialogConfig Add_NoID { get { return _add_NoID; } }
        /// <summary>
        /// The first of three Add_No… cases. All three share the same shape, with a TryAgain button
        /// and the error image, and differ only in their NoID, NoPin or NoAccessCode resource pair.
        /// </summary>
        DialogConfig _add_NoID = new()
        {
            Title = LanguageResources.NoID,
            Detail = LanguageResources.NoIDDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        /// added user with no pin`
        /// </summary>
        public DialogConfig Add_NoPin { get { return _add_NoPin; } }
        /// <summary>
        /// Same shape as Add_NoID above, using the NoPin and NoPinDetail resources. The button is
        /// labelled TryAgain, but no retry action is attached here.
        /// </summary>
        DialogConfig _add_NoPin = new()
        {
            Title = LanguageResources.NoPin,
            Detail = LanguageResources.NoPinDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        /// added user with no access code`
        /// </summary>
        public DialogConfig Add_NoAccessCode { get { return _add_NoAccessCode; } }
        /// <summary>
        /// Same shape as the other two Add_No… cases, using the NoAccessCode pair. Editing the
        /// layout of one does not carry over to the others.
        /// </summary>
        DialogConfig _add_NoAccessCode = new()
        {
            Title = LanguageResources.NoAccessCode,
            Detail = LanguageResources.NoAccessCodeDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        

        /// <summary>
        /// error occurred when inviting user
        /// </summary>
        public DialogConfig AddUser_ErrorOccurred { get { return _addUser_ErrorOccurred; } }
        /// <summary>
        /// The invite failure labels its button TryAgain, while the two invite outcomes below,
        /// already pending and already has access, use OK. Each reads its own resources.
        /// </summary>
        DialogConfig _addUser_ErrorOccurred = new()
        {
            Title = LanguageResources.CouldNotInviteUser,
            Detail = LanguageResources.SomethingWentWrongInvitingUser,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        /// invite already pending for user
        /// </summary>
        public DialogConfig AddUser_InviteAlreadyPending { get { return _addUser_InviteAlreadyPending; } }
        /// <summary>
        /// InviteAlreadyPending and its detail are used only here. The dialog is laid out like the
        /// generic errors, with the error image and an OK button.
        /// </summary>
        DialogConfig _addUser_InviteAlreadyPending = new()
        {
            Title = LanguageResources.InviteAlreadyPending,
            Detail = LanguageResources.InviteAlreadyPendingDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        /// user already has access (can currently happen with Dashboard)
        /// </summary>
        public DialogConfig AddUser_UserAlreadyHasAccess { get { return _addUser_UserAlreadyHasAccess; } }
        /// <summary>
        /// Reads the UserAlreadyHasAccess pair, not the YouAlreadyHaveAccess pair used by
        /// AddUser_YouAlreadyHaveAccess. The two properties show different text even though their
        /// names read alike.
        /// </summary>
        DialogConfig _addUser_UserAlreadyHasAccess = new()
        {
            Title = LanguageResources.UserAlreadyHasAccess,
            Detail = LanguageResources.UserAlreadyHasAccessDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        /// error occurred deleting appliance
        /// </summary>
        public DialogConfig DeleteAppliance_Error { get { return _deleteAppliance_Error; } }
        /// <summary>
        /// The appliance-delete failure has its own title and detail. DeleteHub_Error and
        /// DeleteZone_Error further down are built the same way but from separate resources.
        /// </summary>
        DialogConfig _deleteAppliance_Error = new()
        {
            Title = LanguageResources.CouldNotDeleteAppliance,
            Detail = LanguageResources.SomethingWentWrongDeletingAppliance,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
       /// error occurred when renaming appliance
       /// </summary>
        public DialogConfig ErrorOccurredRenamingAppliance { get { return _errorOccurredRenamingAppliance; } }
        /// <summary>
        /// Reads the CouldNotRenameAppliance pair with an OK button. The hub-rename case further
        /// down uses TryAgain, and the zone-rename case uses OK.
        /// </summary>
        DialogConfig _errorOccurredRenamingAppliance = new()
        {
            Title = LanguageResources.CouldNotRenameAppliance,
            Detail = LanguageResources.SomethingWentWrongRenamingApplianceDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when updating setback / limit temperature setting
        /// </summary>
        public DialogConfig ErrorOccurredUpdatingSetbackTemperature { get { return _errorOccurredUpdatingSetbackTemperature; } }
        /// <summary>
        /// The first of four temperature and hygiene setting failures (setback, boost, normal,
        /// hygiene). Each has its own title and detail pair with the error image and OK.
        /// </summary>
        DialogConfig _errorOccurredUpdatingSetbackTemperature = new()
        {
            Title = LanguageResources.CouldNotUpdateSetbackTemperature,
            Detail = LanguageResources.SomethingWentWrongUpdatingSetbackTemperature,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when updating boost temperature setting
        /// </summary>
        public DialogConfig ErrorOccurredUpdatingBoostTemperature { get { return _errorOccurredUpdatingBoostTemperature; } }
        /// <summary>
        /// Boost setting failure. Built exactly like the setback case above, differing only in its
        /// CouldNotUpdateBoostTemperature and SomethingWentWrongUpdatingBoostTemperature keys.
        /// </summary>
        DialogConfig _errorOccurredUpdatingBoostTemperature = new()
        {
            Title = LanguageResources.CouldNotUpdateBoostTemperature,
            Detail = LanguageResources.SomethingWentWrongUpdatingBoostTemperature,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when updating normal / setpoint temperature setting
        /// </summary>
        public DialogConfig ErrorOccurredUpdatingNormalTemperature { get { return _errorOccurredUpdatingNormalTemperature; } }
        /// <summary>
        /// Normal temperature failure. Same layout as the other setting failures, using the
        /// CouldNotUpdateNormalTemperature pair.
        /// </summary>
        DialogConfig _errorOccurredUpdatingNormalTemperature = new()
        {
            Title = LanguageResources.CouldNotUpdateNormalTemperature,
            Detail = LanguageResources.SomethingWentWrongUpdatingNormalTemperature,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when updating hygiene settings
        /// </summary>
        public DialogConfig ErrorOccurredUpdatingHygieneSettings { get { return _errorOccurredUpdatingHygieneSettings; } }
        /// <summary>
        /// Hygiene settings failure, the last of the setting group. Its resources are used by no
        /// other dialog.
        /// </summary>
        DialogConfig _errorOccurredUpdatingHygieneSettings = new()
        {
            Title = LanguageResources.CouldNotUpdateHygieneSettings,
            Detail = LanguageResources.SomethingWentWrongUpdatingHygieneSettings,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// add hub issue due to the logged in user being a tennant user
        /// </summary>
        public DialogConfig AddHub_TennantAccessNotAllowed { get { return _addHub_TennantAccessNotAllowed; } }
        /// <summary>
        /// The resource keys are TennantAccessNotAllowedTitle and TennantAccessNotAllowedDetails.
        /// Note the plural Details, which differs from the …Detail suffix most keys here use.
        /// </summary>
        DialogConfig _addHub_TennantAccessNotAllowed = new()
        {
            Title = LanguageResources.TennantAccessNotAllowedTitle,
            Detail = LanguageResources.TennantAccessNotAllowedDetails,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// add hub issue due to the hub not being associated with the landlord
        /// </summary>
        public DialogConfig AddHub_WaitingForLandlord { get { return _addHub_WaitingForLandlord; } }
        /// <summary>
        /// Shares HubNotReadyForAccessTitle with the service-engineer case below. Only Detail,
        /// WaitingForLandlordDetail, separates the two popups.
        /// </summary>
        DialogConfig _addHub_WaitingForLandlord = new()
        {
            Title = LanguageResources.HubNotReadyForAccessTitle,
            Detail = LanguageResources.WaitingForLandlordDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// add hub issue due to the hub not being associated with the service engineer
        /// </summary>
        public DialogConfig AddHub_WaitingForServiceEngineer { get { return _addHub_WaitingForServiceEngineer; } }
        /// <summary>
        /// Same title, image and button as the landlord case above. Detail is
        /// WaitingForServiceEngineerDetail.
        /// </summary>
        DialogConfig _addHub_WaitingForServiceEngineer = new()
        {
            Title = LanguageResources.HubNotReadyForAccessTitle,
            Detail = LanguageResources.WaitingForServiceEngineerDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };  

        /// <summary>
        /// add hub issue due to hub being assigned to a different landlord or service user
        /// </summary>
        public DialogConfig AddHub_HubAssignedToDifferentLandlordOrServiceUser { get { return _addHub_HubAssignedToDifferentLandlordOrServiceUser; } }
        /// <summary>
        /// Uses the CouldNotAddHub title, which several add-hub cases share (this one, the next
        /// two, AddHub_ErrorOccurredAddingHub and AddHub_InvalidHubIdEntered). Editing that
        /// resource changes all of their headings.
        /// </summary>
        DialogConfig _addHub_HubAssignedToDifferentLandlordOrServiceUser = new()
        {
            Title = LanguageResources.CouldNotAddHub,
            Detail = LanguageResources.HubAssignedToDifferentUserDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// add hub issue due to the service engineer or landlord account already having access
        /// </summary>
        public DialogConfig AddHub_ServiceOrLandlordAlreadyHasAccess { get { return _addHub_ServiceOrLandlordAlreadyHasAccess; } }
        /// <summary>
        /// Another CouldNotAddHub case. Only ServiceOrLandlordAlreadyHasAccessDetail distinguishes
        /// it from the others with that title.
        /// </summary>
        DialogConfig _addHub_ServiceOrLandlordAlreadyHasAccess = new()
        {
            Title = LanguageResources.CouldNotAddHub,
            Detail = LanguageResources.ServiceOrLandlordAlreadyHasAccessDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// add hub issue due to the hub being linked to a property and accessed by either a PM or a resident
        /// </summary>
        public DialogConfig AddHub_HubLinkedToProperty { get { return _addHub_HubLinkedToProperty; } }
        /// <summary>
        /// Another CouldNotAddHub case, with HubLinkedToProperty as Detail. It uses an OK button,
        /// unlike the generic add-hub failure, which uses TryAgain.
        /// </summary>
        DialogConfig _addHub_HubLinkedToProperty = new()
        {
            Title = LanguageResources.CouldNotAddHub,
            Detail = LanguageResources.HubLinkedToProperty,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// add hub issue due to the hub already being release by a service engineer so waiting for landlord
        /// </summary>
        public DialogConfig AddHub_HubAlreadyReleased { get { return _addHub_HubAlreadyReleased; } }
        /// <summary>
        /// Unlike its add-hub neighbours, this case has its own HubAlreadyReleased title rather
        /// than CouldNotAddHub.
        /// </summary>
        DialogConfig _addHub_HubAlreadyReleased = new()
        {
            Title = LanguageResources.HubAlreadyReleased,
            Detail = LanguageResources.HubAlreadyReleasedByServiceEngineer,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to add a hub
        /// </summary>
        public DialogConfig AddHub_ErrorOccurredAddingHub { get { return _addHub_ErrorOccurredAddingHub; } }
        /// <summary>
        /// The generic add-hub failure pairs the shared CouldNotAddHub title with a TryAgain
        /// button. The more specific add-hub refusals above use OK.
        /// </summary>
        DialogConfig _addHub_ErrorOccurredAddingHub = new()
        {
            Title = LanguageResources.CouldNotAddHub,
            Detail = LanguageResources.SomethingWentWrongAddingHubDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to replace a hub
        /// </summary>
        public DialogConfig AddHub_ErrorOccurredReplacingHub { get { return _addHub_ErrorOccurredReplacingHub; } }
        /// <summary>
        /// Despite its AddHub_ prefix, this case uses its own CouldNotReplaceHub title and
        /// replacement detail, so it does not change when the CouldNotAddHub text does.
        /// </summary>
        DialogConfig _addHub_ErrorOccurredReplacingHub = new()
        {
            Title = LanguageResources.CouldNotReplaceHub,
            Detail = LanguageResources.SomethingWentWrongReplacingHubDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occured when the post code entered is not in the right format
        /// </summary>
        public DialogConfig AddHub_ErrorOccurredInvalidPostCode { get { return _addHub_ErrorOccurredInvalidPostCode; } }
        /// <summary>
        /// Post-code validation uses a TryAgain button and its own InvalidPostCode pair. It shares
        /// no text with the other add-hub cases.
        /// </summary>
        DialogConfig _addHub_ErrorOccurredInvalidPostCode = new()
        {
            Title = LanguageResources.InvalidPostCode,
            Detail = LanguageResources.InvalidPostCodeDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to control the hub
        /// </summary>
        public DialogConfig AddHub_ErrorOccurredTryingToControlHub { get { return _addHub_ErrorOccurredTryingToControlHub; } }
        /// <summary>
        /// CannotControlHub is a different resource from the CannotAddHub title used by the DSM
        /// cases, despite the similar key.
        /// </summary>
        DialogConfig _addHub_ErrorOccurredTryingToControlHub = new()
        {
            Title = LanguageResources.CannotControlHub,
            Detail = LanguageResources.CannotControlHubDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to release the hub
        /// </summary>
        public DialogConfig AddHub_ErrorOccurredTryingToReleaseHub { get { return _addHub_ErrorOccurredTryingToReleaseHub; } }
        /// <summary>
        /// Release failure with its own CouldNotReleaseHub pair and a TryAgain button. As
        /// elsewhere, the label alone attaches no retry behaviour.
        /// </summary>
        DialogConfig _addHub_ErrorOccurredTryingToReleaseHub = new()
        {
            Title = LanguageResources.CouldNotReleaseHub,
            Detail = LanguageResources.CouldNotReleaseHubDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// when user trying to take release of a hub they have already claimed
        /// </summary>
        public DialogConfig AddHub_AlreadyHaveAccessToHub { get { return _addHub_AlreadyHaveAccessToHub; } }
        /// <summary>
        /// Reads AlreadyHaveAccessTitle and AlreadyHaveAccessDetail, a third access-related pair,
        /// separate from the two used by the add-user cases.
        /// </summary>
        DialogConfig _addHub_AlreadyHaveAccessToHub = new()
        {
            Title = LanguageResources.AlreadyHaveAccessTitle,
            Detail = LanguageResources.AlreadyHaveAccessDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// when the hub id entered does not start with GRDS-
        /// </summary>
        public DialogConfig AddHub_InvalidHubIdEntered { get { return _addHub_InvalidHubIdEntered; } }
        /// <summary>
        /// Uses the shared CouldNotAddHub title with PleaseEnterAValidHubId as Detail. Only that
        /// detail marks this case as a format problem rather than a server refusal.
        /// </summary>
        DialogConfig _addHub_InvalidHubIdEntered = new()
        {
            Title = LanguageResources.CouldNotAddHub,
            Detail = LanguageResources.PleaseEnterAValidHubId,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// when the appliance entered is not recognised in product mapping
        /// </summary>
        public DialogConfig AddApplicance_InvalidApplicanceIdEntered { get { return _addApplicance_InvalidApplicanceIdEntered; } }
        /// <summary>
        /// The property and field names use the spelling AddApplicance_…InvalidApplicanceId… and
        /// must be referenced exactly so. The CouldNotAddAppliance title is shared with three later
        /// appliance cases.
        /// </summary>
        DialogConfig _addApplicance_InvalidApplicanceIdEntered = new()
        {
            Title = LanguageResources.CouldNotAddAppliance,
            Detail = LanguageResources.PleaseEnterAValidApplianceId,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// Bluetooth connection problem
        /// </summary>
        public DialogConfig ErrorBLE { get { return _errorBLE; } }
        /// <summary>
        /// The first of four Bluetooth cases sharing CantConnectToHubBLETitle, the gr_pop_hub_error
        /// image and a TryAgain button. They differ only in their Detail resources.
        /// </summary>
        DialogConfig _errorBLE = new()
        {
            Title = LanguageResources.CantConnectToHubBLETitle,
            Detail = LanguageResources.CantConnectToHubBLEDetail,
            Image = "gr_pop_hub_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// Bluetooth connect timeout
        /// </summary>
        public DialogConfig ErrorBLETimeout { get { return _errorBLETimeout; } }
        /// <summary>
        /// Same as ErrorBLE except that Detail is CantConnectToHubBLEScanTimeout. The caller picks
        /// this property for the timeout outcome.
        /// </summary>
        DialogConfig _errorBLETimeout = new()
        {
            Title = LanguageResources.CantConnectToHubBLETitle,
            Detail = LanguageResources.CantConnectToHubBLEScanTimeout,
            Image = "gr_pop_hub_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// Bluetooth scan error
        /// </summary>
        public DialogConfig ErrorBLEStartScanError { get { return _errorBLEStartScanError; } }
        /// <summary>
        /// Same as ErrorBLE except that Detail is CantConnectToHubBLEStartScanError, which keeps a
        /// failure to start the scan separate from a timeout.
        /// </summary>
        DialogConfig _errorBLEStartScanError = new()
        {
            Title = LanguageResources.CantConnectToHubBLETitle,
            Detail = LanguageResources.CantConnectToHubBLEStartScanError,
            Image = "gr_pop_hub_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// the issue when the user didnt have bluetooth enabled, and needs to go to settings to enable it
        /// </summary>
        public DialogConfig BLEPleaseEnableBluetooth { get { return _BLEPleaseEnableBluetooth; } }
        /// <summary>
        /// Sets no Image and uses an OK button, unlike the other Bluetooth dialogs. The field name
        /// starts with a capital, _BLEPleaseEnableBluetooth, while the property is
        /// BLEPleaseEnableBluetooth.
        /// </summary>
        DialogConfig _BLEPleaseEnableBluetooth = new()
        {
            Title = LanguageResources.TurnOnYourBluetoothTitle,
            Detail = LanguageResources.TurnOnYourBluetoothDetail,
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// Bluetooth connection problem
        /// </summary>
        public DialogConfig BLECantConnectToHub { get { return _bLECantConnectToHub; } }
        /// <summary>
        /// Identical to ErrorBLE apart from Detail, which is CantConnectToHubDetail rather than
        /// CantConnectToHubBLEDetail. Check the key when editing either one.
        /// </summary>
        DialogConfig _bLECantConnectToHub = new()
        {
            Title = LanguageResources.CantConnectToHubBLETitle,
            Detail = LanguageResources.CantConnectToHubDetail,
            Image = "gr_pop_hub_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };


        /// <summary>
        /// error occurred when trying to add a zone
        /// </summary>
        public DialogConfig AddZone_ErrorOccurredAddingZone { get { return _addZone_ErrorOccurredAddingZone; } }
        /// <summary>
        /// Zone creation failure with a TryAgain button. The zone-rename case just below uses OK,
        /// so the two zone failures are labelled differently.
        /// </summary>
        DialogConfig _addZone_ErrorOccurredAddingZone = new()
        {
            Title = LanguageResources.CouldNotAddZone,
            Detail = LanguageResources.CouldNotAddZoneDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when renaming zone
        /// </summary>
        public DialogConfig AddZone_ErrorOccurredRenamingZone { get { return _addZone_ErrorOccurredRenamingZone; } }
        /// <summary>
        /// The zone-rename dialog is the one held in this _addZone_… field. The similarly named
        /// _errorOccurredRenamingZone field below belongs to the hub rename.
        /// </summary>
        DialogConfig _addZone_ErrorOccurredRenamingZone = new()
        {
            Title = LanguageResources.CouldNotRenameZone,
            Detail = LanguageResources.CouldNotRenameZoneDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        /// error occurred when renaming hub
        /// </summary>
        public DialogConfig ErrorOccurredRenamingHub { get { return _errorOccurredRenamingZone; } }
        /// <summary>
        /// Although the field is named _errorOccurredRenamingZone, it holds the CouldNotRenameHub
        /// resources and is returned by ErrorOccurredRenamingHub. When editing, look up which
        /// property returns the field rather than going by the field's name.
        /// </summary>
        DialogConfig _errorOccurredRenamingZone = new()
        {
            Title = LanguageResources.CouldNotRenameHub,
            Detail = LanguageResources.CouldNotRenameHubDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        ///  when zone name entered when adding a new zone or renaming an existing zone already exists
        /// </summary>
        public DialogConfig AddZone_ZoneNameAlreadyExists { get { return _addZone_ZoneNameAlreadyExists; } }
        /// <summary>
        /// The zone-name clash used for both adding and renaming reads its own
        /// ZoneNameAlreadyExists pair with an OK button.
        /// </summary>
        DialogConfig _addZone_ZoneNameAlreadyExists = new()
        {
            Title = LanguageResources.ZoneNameAlreadyExistsTitle,
            Detail = LanguageResources.ZoneNameAlreadyExistsDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        ///  when hub name entered when adding a new hub or renaming an existing hub already exists
        /// </summary>
        public DialogConfig HubNameAlreadyExists { get { return _hubNameAlreadyExists; } }
        /// <summary>
        /// The hub-name clash has the same shape as the zone and appliance name clashes next to it,
        /// but each reads separate title and detail resources.
        /// </summary>
        DialogConfig _hubNameAlreadyExists = new()
        {
            Title = LanguageResources.HubNameAlreadyExistsTitle,
            Detail = LanguageResources.HubNameAlreadyExistsDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };


        /// <summary>
        ///  when appliance name entered when renaming an existing appliance already exists
        /// </summary>
        public DialogConfig ApplianceNameAlreadyExists { get { return _applianceNameAlreadyExists; } }
        /// <summary>
        /// The appliance-name clash reads the ApplianceNameAlreadyExists pair. Changing it leaves
        /// the zone and hub versions untouched.
        /// </summary>
        DialogConfig _applianceNameAlreadyExists = new()
        {
            Title = LanguageResources.ApplianceNameAlreadyExistsTitle,
            Detail = LanguageResources.ApplianceNameAlreadyExistsDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        /// when adding new appliance it is already Added in a different zone
        /// </summary>
        public DialogConfig AddAppliance_ApplianceAreadyInDifferentZone { get { return _addAppliance_ApplianceAreadyInDifferentZone; } }
        /// <summary>
        /// Uses the gr_whatzone image and a CheckApplianceList button, not the usual error image
        /// and OK. It shares the ApplianceAlreadyAdded title with the next two cases.
        /// </summary>
        DialogConfig _addAppliance_ApplianceAreadyInDifferentZone = new()
        {
            Title = LanguageResources.ApplianceAlreadyAdded,
            Detail = LanguageResources.ApplianceAlreadyAddedDifferentZoneDetail,
            Image = "gr_whatzone",
            Buttons = new()
            {
                new(){ Text = LanguageResources.CheckApplianceList, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// when adding new appliance it is already in the hub
        /// </summary>
        public DialogConfig AddAppliance_CylinderAreadyInHub { get { return _addAppliance_CylinderAreadyInHub; } }
        /// <summary>
        /// Same title, image and button as the different-zone case above. Only
        /// CylinderAlreadyAddedToHubDetail differs.
        /// </summary>
        DialogConfig _addAppliance_CylinderAreadyInHub = new()
        {
            Title = LanguageResources.ApplianceAlreadyAdded,
            Detail = LanguageResources.CylinderAlreadyAddedToHubDetail,
            Image = "gr_whatzone",
            Buttons = new()
            {
                new(){ Text = LanguageResources.CheckApplianceList, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// when adding new appliance it is already to a different hub
        /// </summary>
        public DialogConfig AddAppliance_ApplianceAreadyToDifferentHub { get { return _addAppliance_ApplianceAreadyToDifferentHub; } }
        /// <summary>
        /// The only dialog here with the gr_pop_hub image. Its AddAnotherAppliance label differs
        /// from the CheckApplianceList button of the two cases above, though the title is the same.
        /// </summary>
        DialogConfig _addAppliance_ApplianceAreadyToDifferentHub = new()
        {
            Title = LanguageResources.ApplianceAlreadyAdded,
            Detail = LanguageResources.ApplianceAlreadyAddedDifferentHubDetail,
            Image = "gr_pop_hub",
            Buttons = new()
            {
                new(){ Text = LanguageResources.AddAnotherAppliance, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying add appliance
        /// </summary>
        public DialogConfig AddAppliance_ErrorOccurredAddingAppliance { get { return _addAppliance_ErrorOccurredAddingAppliance; } }
        /// <summary>
        /// The generic appliance-add failure pairs the shared CouldNotAddAppliance title with a
        /// TryAgain button.
        /// </summary>
        DialogConfig _addAppliance_ErrorOccurredAddingAppliance = new()
        {
            Title = LanguageResources.CouldNotAddAppliance,
            Detail = LanguageResources.CouldNotAddApplianceDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }

            }

        };

        /// <summary>
        /// Adding of the appliance is not possible because it is linked to a property or estate
        /// </summary>
        public DialogConfig AddAppliance_ApplianceLinkedToPropery { get { return _addAppliance_ApplianceLinkedToPropery; } }
        /// <summary>
        /// The property and field spell the name …LinkedToPropery and must be referenced that way.
        /// It uses the CouldNotAddAppliance title with an OK button.
        /// </summary>
        DialogConfig _addAppliance_ApplianceLinkedToPropery = new()
        {
            Title = LanguageResources.CouldNotAddAppliance,
            Detail = LanguageResources.ApplianceLinkedToProperty,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        /// Adding the cylinder is not possible because they already have a cylinder
        /// </summary>
        public DialogConfig AddAppliance_AlreadyHaveCylinder { get { return _addAppliance_AlreadyHaveCylinder; } }
        /// <summary>
        /// Besides the different-hub case, this is the only dialog labelled AddAnotherAppliance. It
        /// pairs that label with the CouldNotAddAppliance title and YouAlreadyHaveACylinder as
        /// Detail.
        /// </summary>
        DialogConfig _addAppliance_AlreadyHaveCylinder = new()
        {
            Title = LanguageResources.CouldNotAddAppliance,
            Detail = LanguageResources.YouAlreadyHaveACylinder,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.AddAnotherAppliance, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        /// error occurred when trying to send invite response
        /// </summary>
        public DialogConfig CouldNotSendInviteResponse { get { return _couldNotSendInviteResponse; } }
        /// <summary>
        /// Invite-response failure with a TryAgain button. The InviteNoLongerExists case below uses
        /// OK.
        /// </summary>
        DialogConfig _couldNotSendInviteResponse = new()
        {
            Title = LanguageResources.CouldNotSendInviteResponse,
            Detail = LanguageResources.SomethingWentWrongSendingInviteResponse,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// when invite no longer exists on the server
        /// </summary>
        public DialogConfig InviteNoLongerExists { get { return _inviteNoLongerExists; } }
        /// <summary>
        /// Reads the InviteNoLongerExists pair, which no other dialog uses, so its wording can be
        /// changed on its own.
        /// </summary>
        DialogConfig _inviteNoLongerExists = new()
        {
            Title = LanguageResources.InviteNoLongerExists,
            Detail = LanguageResources.InviteNoLongerExistsDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }

        };

        /// <summary>
        /// error occurred when trying to delete notifications in the history tab
        /// </summary>
        public DialogConfig CouldNotDeleteNotifications { get { return _couldNotDeleteNotifications; } }
        /// <summary>
        /// Notification-deletion failure with a TryAgain button. The empty-selection case further
        /// down uses OK and different resources.
        /// </summary>
        DialogConfig _couldNotDeleteNotifications = new()
        {
            Title = LanguageResources.CouldNotDeleteNotifications,
            Detail = LanguageResources.SomethingWentWrongDeletingNotifications,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to edit hub name as name fails regular expression
        /// </summary>
        public DialogConfig RenameHub_InvalidName { get { return _renameHub_InvalidName; } }
        /// <summary>
        /// InvalidName and InvalidNameMessage are generic keys. This dialog is the only reader of
        /// them here, despite the RenameHub_ prefix.
        /// </summary>
        DialogConfig _renameHub_InvalidName = new()
        {
            Title = LanguageResources.InvalidName,
            Detail = LanguageResources.InvalidNameMessage,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to delete hub
        /// </summary>
        public DialogConfig DeleteHub_Error { get { return _deleteHub_Error; } }
        /// <summary>
        /// Hub deletion failure reads CouldNotDeleteHub with DeleteHubError as Detail, following
        /// the naming of DeleteZone_Error rather than the SomethingWentWrong… keys.
        /// </summary>
        DialogConfig _deleteHub_Error = new()
        {
            Title = LanguageResources.CouldNotDeleteHub,
            Detail = LanguageResources.DeleteHubError,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to delete history notiification, when nothing has yet been selected
        /// </summary>
        public DialogConfig Notifications_NothingSelectedToDelete { get { return _notifications_NothingSelectedToDelete; } }
        /// <summary>
        /// The empty-selection notice uses the standard error image and an OK button. Its
        /// NoNotificationsSelected pair is used only here.
        /// </summary>
        DialogConfig _notifications_NothingSelectedToDelete = new()
        {
            Title = LanguageResources.NoNotificationsSelected,
            Detail = LanguageResources.NoNotificationsSelectedDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to delete zone (but moved appliances before trying to delte)
        /// </summary>
        public DialogConfig DeleteZoneButAppliancesMoved_Error { get { return _deleteZoneButAppliancesMoved_Error; } }
        /// <summary>
        /// Shares the CouldNotDeleteZone title with DeleteZone_Error further down. Only
        /// AppliancesRemovedButZoneNotDeleted tells the user that the appliances were already
        /// moved.
        /// </summary>
        DialogConfig _deleteZoneButAppliancesMoved_Error = new()
        {
            Title = LanguageResources.CouldNotDeleteZone,
            Detail = LanguageResources.AppliancesRemovedButZoneNotDeleted,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to change zone for single appliance
        /// </summary>
        public DialogConfig ChangeApplianceZoneError { get { return _changeApplianceZoneError; } }
        /// <summary>
        /// Singular form: it reads CouldNotChangeApplianceZone and the …ZoneForAppliance detail,
        /// while the next case reads the plural keys.
        /// </summary>
        DialogConfig _changeApplianceZoneError = new()
        {
            Title = LanguageResources.CouldNotChangeApplianceZone,
            Detail = LanguageResources.SomethingWentWrongUpdatingZoneForAppliance,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to change zone for appliances
        /// </summary>
        public DialogConfig ChangeZoneForAppliancesError { get { return _changeZoneForAppliancesError; } }
        /// <summary>
        /// Plural form of the case above, with CouldNotChangeAppliancesZone and
        /// SomethingWentWrongUpdatingZoneForAppliances. The caller chooses by property.
        /// </summary>
        DialogConfig _changeZoneForAppliancesError = new()
        {
            Title = LanguageResources.CouldNotChangeAppliancesZone,
            Detail = LanguageResources.SomethingWentWrongUpdatingZoneForAppliances,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };


        /// <summary>
        /// error occurred when trying to delete zone
        /// </summary>
        public DialogConfig DeleteZone_Error { get { return _deleteZone_Error; } }
        /// <summary>
        /// The plain zone-delete failure. Same title as the appliances-moved case above, with
        /// DeleteZoneError as Detail.
        /// </summary>
        DialogConfig _deleteZone_Error = new()
        {
            Title = LanguageResources.CouldNotDeleteZone,
            Detail = LanguageResources.DeleteZoneError,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// away date should be in the future
        /// </summary>
        public DialogConfig AwayDateShouldBeInTheFuture { get { return _awayDateShouldBeInTheFuture; } }
        /// <summary>
        /// Reads the InvalidAwayDate pair with the error image and an OK button. It is the only
        /// date check among these dialogs.
        /// </summary>
        DialogConfig _awayDateShouldBeInTheFuture = new()
        {
            Title = LanguageResources.InvalidAwayDate,
            Detail = LanguageResources.InvalidAwayDateDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error could not log in
        /// </summary>
        public DialogConfig ErrorLoggingIn { get { return _erroLoggingIn; } }
        /// <summary>
        /// The general login failure, held in a field spelled _erroLoggingIn. It shares the
        /// CouldNotLogIn title with the no-browser case and reads CouldNotLoginDetail.
        /// </summary>
        DialogConfig _erroLoggingIn = new()
        {
            Title = LanguageResources.CouldNotLogIn,
            Detail = LanguageResources.CouldNotLoginDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to delete account
        /// </summary>
        public DialogConfig DeleteAccount_Error { get { return _deleteAccount_Error; } }
        /// <summary>
        /// Account deletion failure with its own CouldNotDeleteAccount pair and an OK button.
        /// </summary>
        DialogConfig _deleteAccount_Error = new()
        {
            Title = LanguageResources.CouldNotDeleteAccount,
            Detail = LanguageResources.CouldNotDeleteAccountDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to enable service mode
        /// </summary>
        public DialogConfig EnableServiceMode_Error { get { return _enableServiceMode_Error; } }
        /// <summary>
        /// Enabling service mode has its own pair. Disabling and refreshing the code, below, each
        /// read separate resources with the same layout.
        /// </summary>
        DialogConfig _enableServiceMode_Error = new()
        {
            Title = LanguageResources.CouldNotEnableServiceMode,
            Detail = LanguageResources.CouldNotEnableServiceModeDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to disable service mode
        /// </summary>
        public DialogConfig DisableServiceMode_Error { get { return _disableServiceMode_Error; } }
        /// <summary>
        /// Mirror of the enable case, reading the CouldNotDisableServiceMode pair.
        /// </summary>
        DialogConfig _disableServiceMode_Error = new()
        {
            Title = LanguageResources.CouldNotDisableServiceMode,
            Detail = LanguageResources.CouldNotDisableServiceModeDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error occurred when trying to refresh service mode code
        /// </summary>
        public DialogConfig ServiceModeRefresh_Error { get { return _serviceModeRefresh_Error; } }
        /// <summary>
        /// Service-mode code refresh failure, reading the CouldNotRefreshServiceModeCode pair. Its
        /// layout matches the enable and disable cases.
        /// </summary>
        DialogConfig _serviceModeRefresh_Error = new()
        {
            Title = LanguageResources.CouldNotRefreshServiceModeCode,
            Detail = LanguageResources.CouldNotRefreshServiceModeCodeDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error service mode the dsm test command, it tried to load the appliances, but a problem occurred
        /// </summary>
        public DialogConfig ServiceErrorLoadingAppliances { get { return _serviceErrorLoadingAppliances; } }
        /// <summary>
        /// The first of three test failures sharing the CouldNotPerformTest title and the
        /// gr_pop_hub_error image. Unlike the Bluetooth cases with that image, they use OK rather
        /// than TryAgain.
        /// </summary>
        DialogConfig _serviceErrorLoadingAppliances = new()
        {
            Title = LanguageResources.CouldNotPerformTest,
            Detail = LanguageResources.CouldNotPerformTestCouldNotLoadAppliances,
            Image = "gr_pop_hub_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error service mode detects 0 appliances - this because of the hub not being online
        /// </summary>
        public DialogConfig ServiceErrorHubNotOnline { get { return _serviceErrorHubNotOnline; } }
        /// <summary>
        /// Same title, image and button as the load-appliances case above. Only
        /// CouldNotPerformTestHubOffline differs.
        /// </summary>
        DialogConfig _serviceErrorHubNotOnline = new()
        {
            Title = LanguageResources.CouldNotPerformTest,
            Detail = LanguageResources.CouldNotPerformTestHubOffline,
            Image = "gr_pop_hub_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// error service mode - the service mode code rejected the tests
        /// </summary>
        public DialogConfig ServiceTestError { get { return _serviceTestError; } }
        /// <summary>
        /// The last test failure, with ServiceErrorSomethingWentWrongRunningTests as Detail. It is
        /// otherwise the same as the two cases above.
        /// </summary>
        DialogConfig _serviceTestError = new()
        {
            Title = LanguageResources.CouldNotPerformTest,
            Detail = LanguageResources.ServiceErrorSomethingWentWrongRunningTests,
            Image = "gr_pop_hub_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// when products in the hub are locked from local hands, which is all
        /// </summary>
        public DialogConfig AllAppliancesLocked { get { return _allAppliancesLocked; } }
        /// <summary>
        /// The three lock notices here use the adv image key, which no other dialog uses. Each has
        /// its own title and detail pair.
        /// </summary>
        DialogConfig _allAppliancesLocked = new()
        {
            Title= LanguageResources.AllAppliancesLockedTitle,
            Detail = LanguageResources.AllAppliancesLocked,
            Image = "adv",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// when products in the hub are locked from local hands, some are
        /// </summary>
        public DialogConfig SomeAppliancesLocked { get { return _someAppliancesLocked; } }
        /// <summary>
        /// Partial-lock notice, differing from the all-locked one in both its
        /// SomeAppliancesLockedTitle and OneOrMoreAppliancesAreLocked keys.
        /// </summary>
        DialogConfig _someAppliancesLocked = new()
        {
            Title = LanguageResources.SomeAppliancesLockedTitle,
            Detail = LanguageResources.OneOrMoreAppliancesAreLocked,
            Image = "adv",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// when an individual appliances is locked
        /// </summary>
        public DialogConfig ApplianceIsLocked { get { return _applianceIsLocked; } }
        /// <summary>
        /// Single-appliance lock notice. The detail key is spelled ThisProductIslocked, with a
        /// lowercase l, and must be referenced that way.
        /// </summary>
        DialogConfig _applianceIsLocked = new()
        {
            Title = LanguageResources.ThisApplianceIsLockedTitle,
            Detail = LanguageResources.ThisProductIslocked,
            Image = "adv",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// when editing the first schedule start time in a profile or product
        /// </summary>
        public DialogConfig EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod { get { return _editSchedulePeriod_CannotEditStartTimeOfFirstPeriod; } }
        /// <summary>
        /// Reads the CannotEditStartTimeOfFirstPeriod pair with the error image and OK. The same
        /// dialog serves both profile and product schedules.
        /// </summary>
        DialogConfig _editSchedulePeriod_CannotEditStartTimeOfFirstPeriod = new()
        {
            Title = LanguageResources.CannotEditStartTimeOfFirstPeriod,
            Detail = LanguageResources.CannotEditStartTimeOfFirstPeriodDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// when adding schedule period, the start time exists on that product or profile already
        /// </summary>
        public DialogConfig AddSchedulePeriod_StartTimeAlreadyExists { get { return _addSchedulePeriod_StartTimeAlreadyExists; } }
        /// <summary>
        /// Duplicate start-time notice with its own StartTimeAlreadyExists pair. It is separate
        /// from the InvalidPeriod dialogs above, which cover overlapping ranges and end times.
        /// </summary>
        DialogConfig _addSchedulePeriod_StartTimeAlreadyExists = new()
        {
            Title = LanguageResources.StartTimeAlreadyExists,
            Detail = LanguageResources.StartTimeAlreadyExistsDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// Day missing schedule
        /// </summary>
        public DialogConfig CouldNotUpdateSchedule_DayMissingSchedule { get { return _couldNotUpdateSchedule_DayMissingSchedule; } }
        /// <summary>
        /// Uses the same CouldNotUpdateSchedule title as the generic schedule failure. Only the
        /// AllDaysMustHaveOneScheduleDetail text points to the missing day.
        /// </summary>
        DialogConfig _couldNotUpdateSchedule_DayMissingSchedule = new()
        {
            Title = LanguageResources.CouldNotUpdateSchedule,
            Detail = LanguageResources.AllDaysMustHaveOneScheduleDetail,
            Image = "gr_pop_error",
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };

        /// <summary>
        /// a user tried to select a 5GHZ network that is unsupported
        /// </summary>
        public DialogConfig UnsupportedWifiFrequency { get { return _unsupportedWifiFrequency; } }
        /// <summary>
        /// Sets no Image, like the Bluetooth-enable and edit-profile cases, so it keeps
        /// DialogConfig's default. It reads the CouldNotSelectWifiNetwork pair with a single OK
        /// button.
        /// </summary>
        DialogConfig _unsupportedWifiFrequency = new()
        {
            Title = LanguageResources.CouldNotSelectWifiNetwork,
            Detail = LanguageResources.CouldNotSelectWifiNetworkDetail,
            Buttons = new()
            {
                new(){ Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary }
            }
        };
    }
}
