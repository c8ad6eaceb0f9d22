// Stand-in for Microsoft.Identity.Client (MSAL.NET, Android build): results, accounts, errors and options the app uses, plus the sign-in page hook.
namespace Microsoft.Identity.Client;

/// <summary>
/// The sign-in page that Android's browser would show for a B2C user flow. The stand-in cannot draw it: whoever plays the
/// screen (the launcher, a test) sets Handler and answers each request. With no handler, interactive sign-in fails with
/// MsalError.AuthenticationUiFailedError.
/// </summary>
public static class SignInPage
{
    public static Func<SignInRequest, Task<SignInAnswer>> Handler { get; set; }
}

/// <summary>Which B2C user flow the page runs; read from the policy name ("...password..." / "...phone...").</summary>
public enum SignInFlow
{
    SignInOrSignUp,
    ResetPassword,
    ChangePhoneNumber
}

public sealed class SignInRequest
{
    public SignInFlow Flow { get; init; }
    public string Policy { get; init; }
    public string Authority { get; init; }
    /// <summary>The account's user name, or the user the browser's B2C session last saw; null when nobody is known.</summary>
    public string LoginHint { get; init; }
    public string Prompt { get; init; }
    public IReadOnlyList<string> Scopes { get; init; }
    public IReadOnlyDictionary<string, string> ExtraQueryParameters { get; init; }

    public override string ToString() =>
        $"{Flow} ({Policy}){(LoginHint == null ? "" : $" as {LoginHint}")}" +
        string.Concat(ExtraQueryParameters.Select(p => $" {p.Key}={p.Value}"));
}

public sealed class SignInAnswer
{
    /// <summary>The email typed on the page; for the reset and phone flows it may be left out to use the login hint.</summary>
    public string Email { get; init; }
    /// <summary>Display name; kept from an earlier sign-in (or the email's local part) when left out.</summary>
    public string Name { get; init; }
    /// <summary>Sign-in flow: a phone user's number (their sign-in name). Change-phone flow: the new number (required).</summary>
    public string PhoneNumber { get; init; }
    /// <summary>Set for a social account (e.g. "google.com"); null for a local B2C account.</summary>
    public string IdentityProvider { get; init; }
    /// <summary>The user pressed "Forgot your password?" on the sign-in page (B2C error AADB2C90118).</summary>
    public bool ForgotPassword { get; init; }
    public bool Cancelled { get; init; }

    public static SignInAnswer Cancel { get; } = new SignInAnswer { Cancelled = true };
}

public sealed class AuthenticationResult
{
    public AuthenticationResult(string accessToken, string idToken, IAccount account, DateTimeOffset expiresOn,
                                string tenantId, string uniqueId, IEnumerable<string> scopes)
    {
        AccessToken = accessToken;
        IdToken = idToken;
        Account = account;
        ExpiresOn = expiresOn;
        TenantId = tenantId;
        UniqueId = uniqueId;
        Scopes = scopes.ToArray();
    }

    public string AccessToken { get; }
    public string IdToken { get; }
    public IAccount Account { get; }
    public DateTimeOffset ExpiresOn { get; }
    public string TenantId { get; }
    public string UniqueId { get; }
    public IEnumerable<string> Scopes { get; }
}

public interface IAccount
{
    string Username { get; }
    string Environment { get; }
    AccountId HomeAccountId { get; }
}

public sealed class AccountId
{
    public AccountId(string identifier, string objectId, string tenantId)
    {
        Identifier = identifier;
        ObjectId = objectId;
        TenantId = tenantId;
    }

    /// <summary>B2C form: "{oid}-{policy lower-cased}.{tenant id}".</summary>
    public string Identifier { get; }
    /// <summary>B2C form: "{oid}-{policy lower-cased}".</summary>
    public string ObjectId { get; }
    public string TenantId { get; }

    public override string ToString() => Identifier;
}

internal sealed record Account(string Username, string Environment, AccountId HomeAccountId) : IAccount;

public readonly struct Prompt
{
    private Prompt(string value) => PromptValue = value;

    public string PromptValue { get; }

    public static readonly Prompt SelectAccount = new Prompt("select_account");
    public static readonly Prompt NoPrompt = new Prompt("no_prompt");

    public override string ToString() => PromptValue;
}

public sealed class SystemWebViewOptions
{
    /// <summary>iOS only; the Android browser has no such prompt.</summary>
    public bool iOSHidePrivacyPrompt { get; set; }
}

public sealed class DeviceCodeResult
{
    internal DeviceCodeResult(string userCode, string message)
    {
        UserCode = userCode;
        Message = message;
    }

    public string UserCode { get; }
    public string Message { get; }
}

public interface ITokenCache
{
}

/// <summary>
/// On Android, MainActivity hands MSAL the result of the browser activity. Here the sign-in page answers the pending
/// request directly (SignInPage.Handler), so no browser activity is ever started and there is nothing to resume.
/// </summary>
public static class AuthenticationContinuationHelper
{
    public static void SetAuthenticationContinuationEventArgs(int requestCode, object resultCode, object data)
    {
    }
}

public static class MsalError
{
    public const string AuthenticationCanceledError = "authentication_canceled";
    public const string AccessDenied = "access_denied";
    public const string AuthenticationUiFailedError = "authentication_ui_failed";
    public const string UserNullError = "user_null";
    public const string NoTokensFoundError = "no_tokens_found";
    public const string NoClientId = "no_client_id";
}

public class MsalException : Exception
{
    public MsalException(string errorCode, string errorMessage) : base(errorMessage) => ErrorCode = errorCode;

    public string ErrorCode { get; }

    public override string ToString() => $"{GetType().Name}: ErrorCode: {ErrorCode}{System.Environment.NewLine}{base.ToString()}";
}

public class MsalClientException : MsalException
{
    public MsalClientException(string errorCode, string errorMessage) : base(errorCode, errorMessage) { }
}

public class MsalServiceException : MsalException
{
    public MsalServiceException(string errorCode, string errorMessage) : base(errorCode, errorMessage) { }
}

public class MsalUiRequiredException : MsalServiceException
{
    public MsalUiRequiredException(string errorCode, string errorMessage) : base(errorCode, errorMessage) { }
}
