using System.Collections.ObjectModel;

namespace ValleVia.Extensions;

public static class GPACollectionExtensions
{
    #region Methods
    /// <summary>
    /// Clears the target collection and adds the items from the source in one operation.
    /// </summary>
    public static void ResetWith<T>(this ObservableCollection<T> target, IEnumerable<T> source)
    {
        // This raises one Reset notification followed by one Add notification per item, so it is
        // not a single atomic change for listeners.
        target.Clear();
        foreach (T item in source)
            target.Add(item);
    }

    /// <summary>
    /// Replaces an existing item in an ObservableCollection with a new item.
    /// If the old item is not found, nothing happens.
    /// </summary>
    /// <typeparam name="T">The type of items in the collection.</typeparam>
    /// <param name="collection">The ObservableCollection to modify.</param>
    /// <param name="oldItem">The item to replace.</param>
    /// <param name="newItem">The new item to insert in its place.</param>
    public static void Replace<T>(this ObservableCollection<T> collection, T oldItem, T newItem)
    {
        // IndexOf uses default equality, so only the first equal item is replaced.
        int index = collection.IndexOf(oldItem);
        if (index >= 0)
        {
            collection[index] = newItem;
        }
    }
    
    /// <summary>
    /// Removes the first item in the collection that matches the specified predicate.
    /// Since it removes only the first matching instance, it works safely even if there are duplicates.
    /// </summary>
    /// <returns>True if an item was removed, false otherwise.</returns>
    public static bool RemoveFirst<T>(this ObservableCollection<T> collection, Func<T, bool> predicate)
    {
        for (int i = 0; i < collection.Count; i++)
        {
            if (predicate(collection[i]))
            {
                // Stopping right after the first match keeps indexes valid; later matches stay in
                // place.
                collection.RemoveAt(i);
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Returns the first item in the ObservableCollection that matches the given predicate.
    /// If no item matches the condition, returns the default value of the type.
    /// </summary>
    /// <typeparam name="T">The type of items in the collection.</typeparam>
    /// <param name="collection">The ObservableCollection to search.</param>
    /// <param name="predicate">A function to test each item for a condition.</param>
    /// <returns>The first item that matches the predicate, or default if none found.</returns>
    public static T? GetFirst<T>(this ObservableCollection<T> collection, Func<T, bool> predicate)
    {
        // Iterate through each item by index.
        for (int i = 0; i < collection.Count; i++)
        {
            // If the current item matches the condition, return it.
            if (predicate(collection[i]))
                return collection[i];
        }

        // Return the default value for T (null for reference types, 0 or false for value types).
        return default(T);
    }

    /// <summary>
    /// Returns a sequence of unique elements based on a specified key selector.
    /// The operation is memory-efficient as it processes each item sequentially.
    /// </summary>
    /// <typeparam name="TSource">The type of the input sequence elements.</typeparam>
    /// <typeparam name="TKey">The type of the key used for identifying duplicates.</typeparam>
    /// <param name="source">The input sequence to filter.</param>
    /// <param name="keySelector">Function that extracts the key from each element.</param>
    /// <returns>An IEnumerable containing only the unique elements from the source.</returns>
    public static IEnumerable<TSource> DistinctByEx<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
    {
        // HashSet provides O(1) lookups to check for existing keys.
        HashSet<TKey> seenKeys = [];

        // Evaluated lazily; the key selector runs only as the result is enumerated, and again on
        // each new enumeration. The first item for each key is kept.
        foreach (TSource item in source)
        {
            TKey key = keySelector(item);
            
            // Add returns false if the key already exists in the set.
            if (seenKeys.Add(key))
            {
                yield return item;
            }
        }
    }

    /// <summary>
    /// Removes duplicate items from an ObservableCollection based on a specified key selector.
    /// Walking from the end, the last occurrence of each key is kept; earlier duplicates are removed.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements in the collection.</typeparam>
    /// <typeparam name="TKey">The type of the key used to determine duplicates.</typeparam>
    /// <param name="collection">The ObservableCollection to process.</param>
    /// <param name="keySelector">Function to extract the key from each element for duplicate detection.</param>
    public static void RemoveDuplicatesBy<TSource, TKey>(this ObservableCollection<TSource> collection, Func<TSource, TKey> keySelector)
    {
        // For each key the occurrence nearest the end survives, which is the opposite of
        // DistinctByEx.
        HashSet<TKey> seenKeys = [];

        // Iterate backwards to safely remove items while iterating.
        for (int i = collection.Count - 1; i >= 0; i--)
        {
            TKey key = keySelector(collection[i]);
            
            // Add returns false if the key already exists in the set.
            if (!seenKeys.Add(key))
            {
                // Duplicate found - remove it.
                collection.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Raises one Add notification per item.
    /// </summary>
    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        // Iterate through each item and add it to the collection.
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }
    #endregion
}
