// Stand-in for Microsoft.Identity.Client.Extensions.Msal (MSAL's persistent token cache helper): keeps the app's accounts in the named file.
namespace Microsoft.Identity.Client.Extensions.Msal;

public sealed class StorageCreationPropertiesBuilder
{
    private readonly string _fileName;
    private readonly string _directory;

    public StorageCreationPropertiesBuilder(string cacheFileName, string cacheDirectory)
    {
        _fileName = cacheFileName;
        _directory = cacheDirectory;
    }

    public StorageCreationProperties Build() => new StorageCreationProperties(Path.Combine(_directory, _fileName));
}

public sealed class StorageCreationProperties
{
    internal StorageCreationProperties(string cacheFilePath) => CacheFilePath = cacheFilePath;

    public string CacheFilePath { get; }
}

public sealed class MsalCacheHelper
{
    private readonly StorageCreationProperties _properties;

    private MsalCacheHelper(StorageCreationProperties properties) => _properties = properties;

    public static Task<MsalCacheHelper> CreateAsync(StorageCreationProperties storageCreationProperties) =>
        Task.FromResult(new MsalCacheHelper(storageCreationProperties));

    /// <summary>From now on the cache reads and writes the accounts in this helper's file.</summary>
    public void RegisterCache(ITokenCache tokenCache) => ((TokenCache)tokenCache).FilePath = _properties.CacheFilePath;
}
