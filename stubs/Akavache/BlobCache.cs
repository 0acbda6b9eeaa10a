// Stand-in for Akavache (BlobCache.UserAccount, IBlobCache, JsonSerializationMixin, Akavache.Sqlite3 marker):
// a key/value cache with expiry, stored as one JSON file in the data folder so it survives a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    public interface IBlobCache : IDisposable
    {
        IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);
        IObservable<byte[]> Get(string key);
        IObservable<IEnumerable<string>> GetAllKeys();
        IObservable<Unit> Flush();
        IObservable<Unit> Invalidate(string key);
        IObservable<Unit> InvalidateAll();
        IObservable<Unit> Vacuum();
    }

    public interface ISecureBlobCache : IBlobCache
    {
    }

    public static class BlobCache
    {
        private static ISecureBlobCache _userAccount;

        public static string ApplicationName { get; set; } = "AppTrainer";

        public static ISecureBlobCache UserAccount
        {
            // The file path ignores ApplicationName and needs no registration first, while
            // Akavache builds the user-account cache folder from ApplicationName.
            get => _userAccount ?? (_userAccount = new PersistentBlobCache(Path.Combine(Stubs.DataFolder.Path, "blobcache-useraccount.json")));
            set => _userAccount = value;
        }
    }

    /// <summary>One cache entry: raw bytes or an object's JSON with its type name, creation and expiry time.</summary>
    public class CacheEntry
    {
        public string TypeName { get; set; }
        public string Json { get; set; }
        public byte[] Bytes { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset? ExpiresAt { get; set; }
    }

    public class PersistentBlobCache : ISecureBlobCache
    {
        private readonly string _file;
        private readonly Dictionary<string, CacheEntry> _entries;

        public PersistentBlobCache(string file)
        {
            _file = file;
            _entries = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, CacheEntry>>(File.ReadAllText(file)) : null;
            _entries = _entries ?? new Dictionary<string, CacheEntry>();
        }

        private void Save()
        {
            var tmp = _file + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(_entries));
            File.Move(tmp, _file, true);
        }

        /// <summary>
        /// Each write rewrites the whole JSON file on the calling thread before the call returns,
        /// so the returned observable has already completed, while Akavache runs the write
        /// asynchronously on its scheduler.
        /// </summary>
        internal void Put(string key, CacheEntry entry)
        {
            lock (_entries)
            {
                _entries[key] = entry;
                Save();
            }
        }

        /// <summary>Returns the live entry for the key, or null when missing or expired (an expired entry is dropped).</summary>
        internal CacheEntry Find(string key)
        {
            lock (_entries)
            {
                if (key == null || !_entries.TryGetValue(key, out var entry))
                    return null;
                if (entry.ExpiresAt.HasValue && entry.ExpiresAt.Value <= DateTimeOffset.Now)
                {
                    _entries.Remove(key);
                    Save();
                    return null;
                }
                return entry;
            }
        }

        internal List<KeyValuePair<string, CacheEntry>> OfType(string typeName)
        {
            lock (_entries)
            {
                return _entries.Where(e => e.Value.TypeName == typeName && (!e.Value.ExpiresAt.HasValue || e.Value.ExpiresAt.Value > DateTimeOffset.Now)).ToList();
            }
        }

        internal void Remove(IEnumerable<string> keys)
        {
            lock (_entries)
            {
                foreach (var key in keys.ToList())
                {
                    _entries.Remove(key);
                }
                Save();
            }
        }

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
        {
            Put(key, new CacheEntry { Bytes = data, CreatedAt = DateTimeOffset.Now, ExpiresAt = absoluteExpiration });
            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// Get emits null for an entry written by InsertObject, since only Json is set there, and
        /// GetObject throws KeyNotFoundException for an entry written by Insert, while Akavache
        /// keeps objects as serialized bytes under the same key, so both methods read the same
        /// entry.
        /// </summary>
        public IObservable<byte[]> Get(string key)
        {
            var entry = Find(key);
            return entry == null ? Observable.Throw<byte[]>(new KeyNotFoundException(key)) : Observable.Return(entry.Bytes);
        }

        public IObservable<IEnumerable<string>> GetAllKeys()
        {
            lock (_entries)
            {
                return Observable.Return<IEnumerable<string>>(_entries.Where(e => !e.Value.ExpiresAt.HasValue || e.Value.ExpiresAt.Value > DateTimeOffset.Now).Select(e => e.Key).ToList());
            }
        }

        public IObservable<Unit> Flush()
        {
            lock (_entries)
            {
                Save();
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> Invalidate(string key)
        {
            Remove(new[] { key });
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> InvalidateAll()
        {
            lock (_entries)
            {
                Remove(_entries.Keys);
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> Vacuum()
        {
            lock (_entries)
            {
                Remove(_entries.Where(e => e.Value.ExpiresAt.HasValue && e.Value.ExpiresAt.Value <= DateTimeOffset.Now).Select(e => e.Key));
            }
            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// Dispose only saves, and the cache stays usable afterwards, while Akavache shuts the
        /// cache down, and later calls on it throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            Flush();
        }
    }

    public static class JsonSerializationMixin
    {
        /// <summary>
        /// The extensions that call Store cast to PersistentBlobCache, so any other IBlobCache
        /// gives InvalidCastException, while Akavache's extensions work on any IBlobCache.
        /// </summary>
        private static PersistentBlobCache Store(IBlobCache cache) => (PersistentBlobCache)cache;

        private static string TypeName<T>() => typeof(T).FullName;

        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            Store(blobCache).Put(key, new CacheEntry { TypeName = TypeName<T>(), Json = JsonConvert.SerializeObject(value), CreatedAt = DateTimeOffset.Now, ExpiresAt = absoluteExpiration });
            return Observable.Return(Unit.Default);
        }

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            var entry = Store(blobCache).Find(key);
            if (entry == null || entry.Json == null)
                return Observable.Throw<T>(new KeyNotFoundException("The given key '" + key + "' was not present in the cache."));
            try
            {
                return Observable.Return(JsonConvert.DeserializeObject<T>(entry.Json));
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        public static IObservable<IEnumerable<T>> GetAllObjects<T>(this IBlobCache blobCache)
        {
            return Observable.Return<IEnumerable<T>>(Store(blobCache).OfType(TypeName<T>()).Select(e => JsonConvert.DeserializeObject<T>(e.Value.Json)).ToList());
        }

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Invalidate(key);
        }

        public static IObservable<Unit> InvalidateAllObjects<T>(this IBlobCache blobCache)
        {
            var store = Store(blobCache);
            store.Remove(store.OfType(TypeName<T>()).Select(e => e.Key));
            return Observable.Return(Unit.Default);
        }

        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            return blobCache.GetOrFetchObject(key, () => fetchFunc().ToObservable(), absoluteExpiration);
        }

        /// <summary>Emits the cached value if present and not expired; otherwise fetches once, stores and emits it.</summary>
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<IObservable<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            return RunOnce<T>(async subject =>
            {
                var entry = Store(blobCache).Find(key);
                if (entry != null && entry.Json != null)
                {
                    subject.OnNext(JsonConvert.DeserializeObject<T>(entry.Json));
                    return;
                }
                var value = await fetchFunc();
                blobCache.InsertObject(key, value, absoluteExpiration);
                subject.OnNext(value);
            });
        }

        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, Func<DateTimeOffset, bool> fetchPredicate = null, DateTimeOffset? absoluteExpiration = null, bool shouldInvalidateOnError = false, Func<T, bool> cacheValidationPredicate = null)
        {
            return blobCache.GetAndFetchLatest(key, () => fetchFunc().ToObservable(), fetchPredicate, absoluteExpiration, shouldInvalidateOnError, cacheValidationPredicate);
        }

        /// <summary>
        /// Emits the cached value first (if any), then fetches when there is no entry or fetchPredicate(createdAt) is true,
        /// stores and emits the fresh value. The work runs once; later subscribers get a replay.
        /// </summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<IObservable<T>> fetchFunc, Func<DateTimeOffset, bool> fetchPredicate = null, DateTimeOffset? absoluteExpiration = null, bool shouldInvalidateOnError = false, Func<T, bool> cacheValidationPredicate = null)
        {
            return RunOnce<T>(async subject =>
            {
                var entry = Store(blobCache).Find(key);
                if (entry != null && entry.Json != null)
                {
                    subject.OnNext(JsonConvert.DeserializeObject<T>(entry.Json));
                    if (fetchPredicate != null && !fetchPredicate(entry.CreatedAt))
                        return;
                }
                T value;
                try
                {
                    value = await fetchFunc();
                }
                catch (Exception)
                {
                    if (shouldInvalidateOnError)
                        blobCache.Invalidate(key);
                    throw;
                }
                if (cacheValidationPredicate == null || cacheValidationPredicate(value))
                    blobCache.InsertObject(key, value, absoluteExpiration);
                subject.OnNext(value);
            });
        }

        /// <summary>Starts the work on the first subscription (off the caller's thread) and replays its values to every subscriber.</summary>
        private static IObservable<T> RunOnce<T>(Func<ReplaySubject<T>, Task> work)
        {
            var subject = new ReplaySubject<T>();
            var started = 0;
            return Observable.Create<T>(observer =>
            {
                var subscription = subject.Subscribe(observer);
                if (Interlocked.Exchange(ref started, 1) == 0)
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            await work(subject).ConfigureAwait(false);
                            subject.OnCompleted();
                        }
                        catch (Exception ex)
                        {
                            subject.OnError(ex);
                        }
                    });
                }
                return subscription;
            });
        }
    }

    public static class BlobCacheExtensions
    {
        public static IObservable<Unit> Invalidate(this IBlobCache blobCache, IEnumerable<string> keys)
        {
            ((PersistentBlobCache)blobCache).Remove(keys);
            return Observable.Return(Unit.Default);
        }

        public static ConfiguredTaskAwaitable<T> ConfigureAwait<T>(this IObservable<T> observable, bool continueOnCapturedContext)
        {
            return observable.ToTask().ConfigureAwait(continueOnCapturedContext);
        }
    }
}

namespace Akavache.Sqlite3
{
    /// <summary>
    /// An empty class here, with no members, while in Akavache.Sqlite3 it is a SQLite-backed
    /// IBlobCache.
    /// </summary>
    public class SQLitePersistentBlobCache
    {
    }
}
