// Stand-in for Microsoft.Identity.Client (MSAL.NET, Android build): the public client, its token requests and its account cache, over a local sign-in page instead of Azure AD B2C.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.IdentityModel.Abstractions;

namespace Microsoft.Identity.Client;

public sealed class PublicClientApplicationBuilder
{
    private readonly string _clientId;
    private string _authority;
    private string _redirectUri;
    private IIdentityLogger _logger;
    private bool _pii;

    private PublicClientApplicationBuilder(string clientId) => _clientId = clientId;

    public static PublicClientApplicationBuilder Create(string clientId) => new PublicClientApplicationBuilder(clientId);

    public PublicClientApplicationBuilder WithExperimentalFeatures(bool enableExperimentalFeatures = true) => this;

    /// <summary>"https://{tenant}.b2clogin.com/tfp/{domain}/{policy}"; the default authority of every request.</summary>
    public PublicClientApplicationBuilder WithB2CAuthority(string authorityUri)
    {
        _authority = B2CAuthority.Parse(authorityUri).Uri;
        return this;
    }

    public PublicClientApplicationBuilder WithLogging(IIdentityLogger identityLogger, bool enablePiiLogging = false)
    {
        _logger = identityLogger;
        _pii = enablePiiLogging;
        return this;
    }

    /// <summary>iOS keychain sharing; nothing to do on Android.</summary>
    public PublicClientApplicationBuilder WithIosKeychainSecurityGroup(string keychainSecurityGroup) => this;

    public PublicClientApplicationBuilder WithRedirectUri(string redirectUri)
    {
        _redirectUri = new Uri(redirectUri).OriginalString;
        return this;
    }

    public IPublicClientApplication Build()
    {
        if (string.IsNullOrEmpty(_clientId))
        {
            throw new MsalClientException(MsalError.NoClientId, "No ClientId was specified.");
        }
        if (_authority == null)
        {
            throw new MsalClientException("invalid_authority", "A B2C application needs WithB2CAuthority.");
        }
        return new PublicClientApplication(_clientId, _authority, _redirectUri ?? $"msal{_clientId}://auth", _logger, _pii);
    }
}

public interface IPublicClientApplication
{
    bool IsSystemWebViewAvailable { get; }
    ITokenCache UserTokenCache { get; }
    bool IsUserInteractive();
    Task<IEnumerable<IAccount>> GetAccountsAsync();
    Task RemoveAsync(IAccount account);
    AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
    AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);
    AcquireTokenWithDeviceCodeParameterBuilder AcquireTokenWithDeviceCode(IEnumerable<string> scopes, Func<DeviceCodeResult, Task> deviceCodeResultCallback);
}

public sealed class AcquireTokenInteractiveParameterBuilder
{
    private readonly PublicClientApplication _app;
    private readonly string[] _scopes;
    private IAccount _account;
    private Prompt _prompt = Prompt.SelectAccount;
    private string _authority;
    private Dictionary<string, string> _extra = new Dictionary<string, string>();

    internal AcquireTokenInteractiveParameterBuilder(PublicClientApplication app, IEnumerable<string> scopes)
    {
        _app = app;
        _scopes = scopes.ToArray();
    }

    public AcquireTokenInteractiveParameterBuilder WithAccount(IAccount account)
    {
        _account = account;
        return this;
    }

    public AcquireTokenInteractiveParameterBuilder WithPrompt(Prompt prompt)
    {
        _prompt = prompt;
        return this;
    }

    public AcquireTokenInteractiveParameterBuilder WithB2CAuthority(string authorityUri)
    {
        _authority = B2CAuthority.Parse(authorityUri).Uri;
        return this;
    }

    /// <summary>The Android activity the browser would return to; the sign-in page needs none.</summary>
    public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object parent) => this;

    public AcquireTokenInteractiveParameterBuilder WithSystemWebViewOptions(SystemWebViewOptions options) => this;

    public AcquireTokenInteractiveParameterBuilder WithExtraQueryParameters(Dictionary<string, string> extraQueryParameters)
    {
        _extra = new Dictionary<string, string>(extraQueryParameters ?? new Dictionary<string, string>());
        return this;
    }

    public Task<AuthenticationResult> ExecuteAsync(CancellationToken cancellationToken = default) =>
        _app.InteractiveAsync(_authority, _scopes, _account, _prompt, _extra, null, cancellationToken);
}

public sealed class AcquireTokenSilentParameterBuilder
{
    private readonly PublicClientApplication _app;
    private readonly string[] _scopes;
    private readonly IAccount _account;

    internal AcquireTokenSilentParameterBuilder(PublicClientApplication app, IEnumerable<string> scopes, IAccount account)
    {
        _app = app;
        _scopes = scopes.ToArray();
        _account = account;
    }

    public Task<AuthenticationResult> ExecuteAsync(CancellationToken cancellationToken = default) => _app.SilentAsync(_scopes, _account);
}

public sealed class AcquireTokenWithDeviceCodeParameterBuilder
{
    private readonly PublicClientApplication _app;
    private readonly string[] _scopes;
    private readonly Func<DeviceCodeResult, Task> _callback;

    internal AcquireTokenWithDeviceCodeParameterBuilder(PublicClientApplication app, IEnumerable<string> scopes, Func<DeviceCodeResult, Task> callback)
    {
        _app = app;
        _scopes = scopes.ToArray();
        _callback = callback;
    }

    /// <summary>Tells the user a code through the callback, then waits for the sign-in page as the other device.</summary>
    public Task<AuthenticationResult> ExecuteAsync(CancellationToken cancellationToken = default) =>
        _app.InteractiveAsync(null, _scopes, null, Prompt.SelectAccount, new Dictionary<string, string>(), _callback, cancellationToken);
}

internal sealed class PublicClientApplication : IPublicClientApplication
{
    private readonly string _clientId;
    private readonly string _authority;
    private readonly string _redirectUri;
    private readonly IIdentityLogger _logger;
    private readonly bool _pii;
    private readonly TokenCache _cache = new TokenCache();

    internal PublicClientApplication(string clientId, string authority, string redirectUri, IIdentityLogger logger, bool pii)
    {
        _clientId = clientId;
        _authority = authority;
        _redirectUri = redirectUri;
        _logger = logger;
        _pii = pii;
    }

    public bool IsSystemWebViewAvailable => true;

    public ITokenCache UserTokenCache => _cache;

    public bool IsUserInteractive() => true;

    public Task<IEnumerable<IAccount>> GetAccountsAsync() =>
        Task.FromResult<IEnumerable<IAccount>>(_cache.Read(s => s.Accounts.Where(a => a.ClientId == _clientId)
                                                                          .Select(a => ToAccount(s, a)).ToList()));

    public Task RemoveAsync(IAccount account)
    {
        if (account != null)
        {
            _cache.Write(s => s.Accounts.RemoveAll(a => a.ClientId == _clientId && a.Identifier == account.HomeAccountId.Identifier));
            Log(EventLogLevel.Informational, $"Removed account {Pii(account.Username)}.");
        }
        return Task.CompletedTask;
    }

    public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) => new AcquireTokenInteractiveParameterBuilder(this, scopes);

    public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account) => new AcquireTokenSilentParameterBuilder(this, scopes, account);

    public AcquireTokenWithDeviceCodeParameterBuilder AcquireTokenWithDeviceCode(IEnumerable<string> scopes, Func<DeviceCodeResult, Task> deviceCodeResultCallback) =>
        new AcquireTokenWithDeviceCodeParameterBuilder(this, scopes, deviceCodeResultCallback);

    internal Task<AuthenticationResult> SilentAsync(string[] scopes, IAccount account)
    {
        if (account == null)
        {
            return Task.FromException<AuthenticationResult>(Fail(new MsalUiRequiredException(MsalError.UserNullError,
                "No account or login hint was passed to the AcquireTokenSilent call.")));
        }
        var result = _cache.Write(s =>
        {
            var kept = s.Accounts.FirstOrDefault(a => a.ClientId == _clientId && a.Identifier == account.HomeAccountId.Identifier);
            if (kept == null)
            {
                return null;
            }
            kept.LastUsed = DateTimeOffset.UtcNow;
            return Issue(s, kept, scopes);
        });
        return result != null
            ? Task.FromResult(result)
            : Task.FromException<AuthenticationResult>(Fail(new MsalUiRequiredException(MsalError.NoTokensFoundError,
                "No account or tokens for it were found in the cache.")));
    }

    internal async Task<AuthenticationResult> InteractiveAsync(string authorityUri, string[] scopes, IAccount account, Prompt prompt,
                                                               Dictionary<string, string> extra, Func<DeviceCodeResult, Task> deviceCode,
                                                               CancellationToken cancellationToken)
    {
        var authority = B2CAuthority.Parse(authorityUri ?? _authority);
        var handler = SignInPage.Handler ?? throw Fail(new MsalClientException(MsalError.AuthenticationUiFailedError,
                                                                                   $"No sign-in page can be shown for {_redirectUri} (SignInPage.Handler is not set)."));
        var policy = authority.Policy.ToLowerInvariant();
        var request = new SignInRequest
        {
            Flow = policy.Contains("password") ? SignInFlow.ResetPassword : policy.Contains("phone") ? SignInFlow.ChangePhoneNumber : SignInFlow.SignInOrSignUp,
            Policy = authority.Policy,
            Authority = authority.Uri,
            // The browser keeps the B2C session of the user who last signed in through it.
            LoginHint = account?.Username ?? _cache.Read(s => s.Accounts.Where(a => a.ClientId == _clientId).OrderByDescending(a => a.LastUsed)
                                                              .Select(a => ToAccount(s, a).Username).FirstOrDefault()),
            Prompt = prompt.PromptValue,
            Scopes = scopes,
            ExtraQueryParameters = extra
        };
        if (deviceCode != null)
        {
            var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
            await deviceCode(new DeviceCodeResult(code, $"To sign in, answer the sign-in page ({request}) and enter the code {code}.")).ConfigureAwait(false);
        }
        Log(EventLogLevel.Informational, $"Showing the sign-in page: {request.Flow} ({request.Policy}).");
        var answer = await handler(request).WaitAsync(cancellationToken).ConfigureAwait(false);
        if (answer == null || answer.Cancelled)
        {
            throw Fail(new MsalClientException(MsalError.AuthenticationCanceledError, "User canceled authentication."));
        }
        if (answer.ForgotPassword)
        {
            throw Fail(new MsalServiceException(MsalError.AccessDenied, "AADB2C90118: The user has forgotten their password."));
        }
        var login = answer.Email ?? (request.Flow == SignInFlow.SignInOrSignUp ? answer.PhoneNumber : null) ?? request.LoginHint;
        if (string.IsNullOrWhiteSpace(login))
        {
            throw Fail(new MsalClientException(MsalError.AuthenticationUiFailedError, "The sign-in page gave no email or phone number."));
        }
        if (request.Flow == SignInFlow.ChangePhoneNumber && string.IsNullOrWhiteSpace(answer.PhoneNumber))
        {
            throw Fail(new MsalClientException(MsalError.AuthenticationUiFailedError, "The change-phone page gave no phone number."));
        }

        var result = _cache.Write(s =>
        {
            var user = s.Users.FirstOrDefault(u => Same(u.Email, login) || Same(u.PhoneNumber, login));
            if (user == null)
            {
                if (request.Flow != SignInFlow.SignInOrSignUp)
                {
                    return null;
                }
                var email = login.Contains('@') ? login.Trim() : null;
                user = new StoredUser
                {
                    Oid = StableGuid(login.Trim().ToLowerInvariant()),
                    Email = email,
                    Name = (email ?? login).Split('@')[0].Trim()
                };
                s.Users.Add(user);
            }
            user.Name = string.IsNullOrWhiteSpace(answer.Name) ? user.Name : answer.Name.Trim();
            user.PhoneNumber = string.IsNullOrWhiteSpace(answer.PhoneNumber) || request.Flow == SignInFlow.ResetPassword ? user.PhoneNumber : answer.PhoneNumber.Trim();
            user.IdentityProvider = answer.IdentityProvider ?? user.IdentityProvider;

            var kept = new StoredAccount
            {
                ClientId = _clientId,
                Oid = user.Oid,
                Policy = authority.Policy,
                Environment = authority.Environment,
                TenantId = authority.TenantId,
                LastUsed = DateTimeOffset.UtcNow
            };
            s.Accounts.RemoveAll(a => a.ClientId == _clientId && a.Identifier == kept.Identifier);
            s.Accounts.Add(kept);
            return Issue(s, kept, scopes);
        });
        if (result == null)
        {
            throw Fail(new MsalServiceException(MsalError.AccessDenied, "AADB2C99002: This user does not exist and cannot use this application."));
        }
        Log(EventLogLevel.Informational, $"Signed in {Pii(result.Account.Username)} with {authority.Policy}.");
        return result;
    }

    private AuthenticationResult Issue(CacheState s, StoredAccount kept, string[] scopes)
    {
        var user = s.Users.First(u => u.Oid == kept.Oid);
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var names = user.Name.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var claims = new Dictionary<string, object>
        {
            ["iss"] = $"https://{kept.Environment}/{kept.TenantId}/v2.0/",
            ["sub"] = user.Oid,
            ["aud"] = _clientId,
            ["iat"] = now,
            ["nbf"] = now,
            ["exp"] = now + 3600,
            ["tid"] = kept.TenantId,
            ["tfp"] = kept.Policy,
            ["oid"] = user.Oid,
            ["name"] = user.Name,
            ["given_name"] = names.FirstOrDefault() ?? "",
            ["family_name"] = names.Length > 1 ? names[1] : ""
        };
        if (user.Email != null)
        {
            claims["emails"] = new[] { user.Email };
        }
        if (user.PhoneNumber != null)
        {
            claims["signInNames.phoneNumber"] = user.PhoneNumber;
        }
        if (user.IdentityProvider != null)
        {
            claims["idp"] = user.IdentityProvider;
        }
        var idToken = Jwt(claims);
        claims["scp"] = string.Join(' ', scopes.Select(x => x[(x.LastIndexOf('/') + 1)..]));
        return new AuthenticationResult(Jwt(claims), idToken, ToAccount(s, kept), DateTimeOffset.FromUnixTimeSeconds(now + 3600),
                                        kept.TenantId, user.Oid, scopes);
    }

    private static IAccount ToAccount(CacheState s, StoredAccount a)
    {
        var user = s.Users.First(u => u.Oid == a.Oid);
        return new Account(user.Email ?? user.PhoneNumber, a.Environment, new AccountId(a.Identifier, a.ObjectId, a.TenantId));
    }

    private static string Jwt(Dictionary<string, object> claims) =>
        $"{Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}")}.{Base64Url(JsonSerializer.Serialize(claims))}.";

    private static string Base64Url(string text) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    internal static string StableGuid(string key) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(key))).ToString();

    private static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    private string Pii(string text) => _pii ? text : "(hidden)";

    private Exception Fail(MsalException ex)
    {
        Log(EventLogLevel.Warning, $"{ex.GetType().Name} {ex.ErrorCode}: {ex.Message}");
        return ex;
    }

    private void Log(EventLogLevel level, string message)
    {
        if (_logger?.IsEnabled(level) == true)
        {
            _logger.Log(new LogEntry { EventLogLevel = level, Message = $"MSAL: {message}" });
        }
    }
}

internal sealed record B2CAuthority(string Uri, string Environment, string TenantId, string Policy)
{
    /// <summary>"https://{host}/tfp/{tenant domain}/{policy}" or "https://{host}/{tenant domain}/{policy}".</summary>
    internal static B2CAuthority Parse(string authorityUri)
    {
        var uri = new System.Uri(authorityUri, UriKind.Absolute);
        var parts = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).SkipWhile(p => p == "tfp").ToArray();
        if (uri.Scheme != "https" || parts.Length != 2)
        {
            throw new ArgumentException($"'{authorityUri}' is not a B2C authority (https://host/tfp/tenant/policy).", nameof(authorityUri));
        }
        return new B2CAuthority($"https://{uri.Host}/tfp/{parts[0]}/{parts[1]}/", uri.Host,
                                PublicClientApplication.StableGuid(parts[0].ToLowerInvariant()), parts[1]);
    }
}

internal sealed class StoredUser
{
    public string Oid { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string Name { get; set; }
    public string IdentityProvider { get; set; }
}

internal sealed class StoredAccount
{
    public string ClientId { get; set; }
    public string Oid { get; set; }
    public string Policy { get; set; }
    public string Environment { get; set; }
    public string TenantId { get; set; }
    public DateTimeOffset LastUsed { get; set; }
    internal string ObjectId => $"{Oid}-{Policy.ToLowerInvariant()}";
    internal string Identifier => $"{ObjectId}.{TenantId}";
}

/// <summary>
/// The B2C users this device has seen (B2C's directory stands here) and the signed-in accounts (MSAL's cache on the
/// device), kept in one JSON file and read afresh on every call so another run sees them.
/// </summary>
internal sealed class CacheState
{
    public List<StoredUser> Users { get; set; } = new List<StoredUser>();
    public List<StoredAccount> Accounts { get; set; } = new List<StoredAccount>();
}

internal sealed class TokenCache : ITokenCache
{
    private static readonly object Gate = new object();

    internal string FilePath { get; set; } = Path.Combine(
        System.Environment.GetEnvironmentVariable("FENVOVEX_DEVICE_DIR") is { Length: > 0 } dir
            ? dir
            : Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".fenvovex-device"),
        "msal-accounts.json");

    internal T Read<T>(Func<CacheState, T> read)
    {
        lock (Gate)
        {
            return read(Load());
        }
    }

    internal T Write<T>(Func<CacheState, T> change)
    {
        lock (Gate)
        {
            var state = Load();
            var result = change(state);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(state, new JsonSerializerOptions { WriteIndented = true }));
            return result;
        }
    }

    private CacheState Load() =>
        File.Exists(FilePath) ? JsonSerializer.Deserialize<CacheState>(File.ReadAllText(FilePath)) ?? new CacheState() : new CacheState();
}
