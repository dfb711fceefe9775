/*
 * Restores a selection from the cache. The key stored under the given name is compared with each
 * item's key, and the first item that matches is passed to setSelected, or default if none does.
 * Nothing is called when no key is cached.
 */
using ValleVia.Interfaces;

namespace ValleVia.Extensions;

public static class GPASelectionCacheExtensions
{
    #region Methods
    public static void RestoreSelection<TItem, TKey>(this GPAISelectionCacheService cache, string key, IEnumerable<TItem> items, Func<TItem?, TKey?> keySelector, Action<TItem?> setSelected)
    {
        TKey? cachedKey = cache.Get<TKey>(key);

        if (cachedKey != null)
        {
            TItem? match = items.FirstOrDefault(x => 
                EqualityComparer<TKey>.Default.Equals(keySelector(x), cachedKey));
            setSelected(match);
        }
    }
    #endregion
}
