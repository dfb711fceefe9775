using System.Collections.Concurrent;
using ValleVia.Interfaces;

namespace ValleVia.Services
{
    /// <summary>
    /// Keeps what a screen selected (filters, pages) under a key, so the screen finds it again.
    /// </summary>
    public class GPASelectionCacheService : GPAISelectionCacheService
    {
        private readonly ConcurrentDictionary<string, object?> _cache = new();

        public void Set<T>(string key, T value) => _cache[key] = value;

        public T? Get<T>(string key) => _cache.TryGetValue(key, out var value) && value is T typed ? typed : default;

        public bool Contains(string key) => _cache.ContainsKey(key);

        public void Remove(string key) => _cache.TryRemove(key, out _);

        public void Clear() => _cache.Clear();

        public void Clear(string key) => Remove(key);
    }
}
