// Stand-in for Akavache (not served here): the object members of the caches, stored as Newtonsoft JSON.
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache;

/// <summary>
/// Objects in a cache: each read deserializes a fresh copy; a missing or expired key is a KeyNotFoundException
/// through OnError. Type names are written where a value's type differs from its declared one, so models round-trip.
/// </summary>
public static class JsonSerializationMixin
{
    public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null)
    {
        try
        {
            Put(Store(blobCache), key, value, absoluteExpiration);
            return Observable.Return(Unit.Default);
        }
        catch (Exception ex)
        {
            return Observable.Throw<Unit>(ex);
        }
    }

    public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
    {
        try
        {
            if (Store(blobCache).TryRead(key, out var entry))
            {
                return Observable.Return(JsonConvert.DeserializeObject<T>(entry.Json, Settings()));
            }
            return Observable.Throw<T>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
        }
        catch (Exception ex)
        {
            return Observable.Throw<T>(ex);
        }
    }

    public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key)
    {
        return blobCache.Invalidate(key);
    }

    /// <summary>Removes every entry that was inserted as a T.</summary>
    public static IObservable<Unit> InvalidateAllObjects<T>(this IBlobCache blobCache)
    {
        Store(blobCache).RemoveWhere(e => e.Value.Type == typeof(T).FullName);
        return Observable.Return(Unit.Default);
    }

    /// <summary>
    /// On subscribe: emits the cached value if there is one; then, when there is none or fetchPredicate(its creation
    /// time) is true (always, without a predicate), awaits fetchFunc, stores its result and emits it. A failed fetch
    /// goes to OnError after the cached value. A cached value that cannot be read counts as none.
    /// </summary>
    public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc,
        Func<DateTimeOffset, bool> fetchPredicate = null, DateTimeOffset? absoluteExpiration = null)
    {
        return Observable.Create<T>(async (observer, cancel) =>
        {
            var store = Store(blobCache);
            if (store.TryRead(key, out var entry))
            {
                T cached;
                try
                {
                    cached = JsonConvert.DeserializeObject<T>(entry.Json, Settings());
                }
                catch (JsonException)
                {
                    entry = null;
                    cached = default;
                }
                if (entry != null)
                {
                    observer.OnNext(cached);
                    if (fetchPredicate != null && !fetchPredicate(entry.CreatedAt))
                    {
                        observer.OnCompleted();
                        return;
                    }
                }
            }
            var fetched = await fetchFunc();
            Put(store, key, fetched, absoluteExpiration);
            observer.OnNext(fetched);
            observer.OnCompleted();
        });
    }

    private static void Put<T>(BlobStore store, string key, T value, DateTimeOffset? absoluteExpiration)
    {
        store.Write(key, new CacheEntry
        {
            Type = typeof(T).FullName,
            Json = JsonConvert.SerializeObject(value, typeof(T), Settings()),
            CreatedAt = DateTimeOffset.Now,
            ExpiresAt = absoluteExpiration,
        });
    }

    private static BlobStore Store(IBlobCache blobCache)
    {
        return blobCache as BlobStore ?? throw new NotSupportedException("Only the caches of BlobCache hold objects.");
    }

    private static JsonSerializerSettings Settings()
    {
        return new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateTimeZoneHandling = BlobCache.ForcedDateTimeKind switch
            {
                DateTimeKind.Utc => DateTimeZoneHandling.Utc,
                DateTimeKind.Local => DateTimeZoneHandling.Local,
                DateTimeKind.Unspecified => DateTimeZoneHandling.Unspecified,
                _ => DateTimeZoneHandling.RoundtripKind,
            },
        };
    }
}
