/*
 * Keeps a bounded list of search text and result pairs, evicting the oldest entry when full.
 * Re-adding a text replaces its entry and moves it to the newest end. Lookups scan linearly and do
 * not change the order.
 */
using System;
using System.Collections.Generic;

namespace Util
{
    public class TextSearchResultCache<T>
    {
        uint size;
        List<KeyValuePair<string, T>> searchResults = new List<KeyValuePair<string, T>>();

        public TextSearchResultCache(uint size)
        {
            this.size = size;
        }

        public void Add(string searchText, T result)
        {
            searchResults.RemoveAll(pair => pair.Key.Equals(searchText));
            searchResults.Add(new KeyValuePair<string, T>(searchText, result));
            // Only one entry is added per call, so removing one keeps the count at most size. With
            // size 0, the new entry is dropped at once.
            if (searchResults.Count > size)
            {
                searchResults.RemoveAt(0);
            }
        }

        public bool Get(string searchText, out T result)
        {
            foreach (var pair in searchResults)
            {
                if (pair.Key.Equals(searchText))
                {
                    result = pair.Value;
                    return true;
                }
            }
            result = default(T);
            return false;
        }

        /// <summary>
        /// A miss returns default, which looks the same as a stored default value.
        /// </summary>
        public T Get(string searchText)
        {
            foreach (var pair in searchResults)
            {
                if (pair.Key.Equals(searchText))
                {
                    return pair.Value;
                }
            }
            return default(T);
        }

        public void Clear()
        {
            searchResults.Clear();
        }
    }
}
