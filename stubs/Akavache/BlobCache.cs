// Stand-in for Akavache (not served here): the static caches, their set-up, and one store class behind them.
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache;

/// <summary>Sets the application name, as Akavache's registration does before the caches are used.</summary>
public static class Registrations
{
    public static void Start(string applicationName)
    {
        BlobCache.ApplicationName = applicationName;
    }
}

/// <summary>
/// The app's caches. LocalMachine and UserAccount keep their entries in files under
/// $FENVOVEX_DEVICE_DIR/cache/ (default ~/.fenvovex-device/cache/), so a restart finds them; InMemory does not persist.
/// </summary>
public static class BlobCache
{
    private static readonly object Gate = new object();
    private static IBlobCache _localMachine;
    private static IBlobCache _userAccount;
    private static IBlobCache _inMemory;

    public static string ApplicationName { get; set; }

    /// <summary>Kind given to every DateTime read back from a cache; null keeps what was stored.</summary>
    public static DateTimeKind? ForcedDateTimeKind { get; set; }

    public static IBlobCache LocalMachine => Store(ref _localMachine, "LocalMachine");

    public static IBlobCache UserAccount => Store(ref _userAccount, "UserAccount");

    public static IBlobCache InMemory => Store(ref _inMemory, null);

    public static void EnsureInitialized()
    {
        _ = LocalMachine;
        _ = UserAccount;
        _ = InMemory;
    }

    /// <summary>Folder of the persistent stores.</summary>
    public static string CacheDirectory
    {
        get
        {
            var root = Environment.GetEnvironmentVariable("FENVOVEX_DEVICE_DIR");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fenvovex-device");
            }
            return Path.Combine(root, "cache");
        }
    }

    private static IBlobCache Store(ref IBlobCache field, string name)
    {
        lock (Gate)
        {
            return field ??= new BlobStore(name == null ? null : Path.Combine(CacheDirectory, name + ".json"));
        }
    }
}

/// <summary>A key/value cache. Every call does its work at once; the observable carries the result or the error.</summary>
public interface IBlobCache
{
    /// <summary>The stored bytes (an object's JSON in UTF-8); a missing or expired key gives KeyNotFoundException.</summary>
    IObservable<byte[]> Get(string key);

    IObservable<Unit> Invalidate(string key);

    IObservable<Unit> InvalidateAll();
}

/// <summary>One stored value: its JSON, the type it was stored as, when, and until when.</summary>
internal sealed class CacheEntry
{
    public string Type { get; set; }
    public string Json { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? ExpiresAt { get; set; }
}

internal sealed class BlobStore : IBlobCache
{
    private readonly string _file;
    private readonly Dictionary<string, CacheEntry> _entries;

    public BlobStore(string file)
    {
        _file = file;
        _entries = file != null && File.Exists(file)
            ? JsonConvert.DeserializeObject<Dictionary<string, CacheEntry>>(File.ReadAllText(file)) ?? new Dictionary<string, CacheEntry>()
            : new Dictionary<string, CacheEntry>();
    }

    public IObservable<byte[]> Get(string key)
    {
        return TryRead(key, out var entry)
            ? Observable.Return(System.Text.Encoding.UTF8.GetBytes(entry.Json))
            : Observable.Throw<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
    }

    public IObservable<Unit> Invalidate(string key)
    {
        RemoveWhere(k => k.Key == key);
        return Observable.Return(Unit.Default);
    }

    public IObservable<Unit> InvalidateAll()
    {
        RemoveWhere(_ => true);
        return Observable.Return(Unit.Default);
    }

    internal bool TryRead(string key, out CacheEntry entry)
    {
        lock (_entries)
        {
            if (_entries.TryGetValue(key, out entry) && entry.ExpiresAt <= DateTimeOffset.Now)
            {
                _entries.Remove(key);
                Save();
                entry = null;
            }
            return entry != null;
        }
    }

    internal void Write(string key, CacheEntry entry)
    {
        lock (_entries)
        {
            _entries[key] = entry;
            Save();
        }
    }

    internal void RemoveWhere(Func<KeyValuePair<string, CacheEntry>, bool> predicate)
    {
        lock (_entries)
        {
            var keys = _entries.Where(predicate).Select(e => e.Key).ToList();
            foreach (var key in keys)
            {
                _entries.Remove(key);
            }
            if (keys.Count > 0)
            {
                Save();
            }
        }
    }

    private void Save()
    {
        if (_file == null)
        {
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(_file));
        var temp = _file + ".tmp";
        File.WriteAllText(temp, JsonConvert.SerializeObject(_entries));
        File.Move(temp, _file, true);
    }
}
