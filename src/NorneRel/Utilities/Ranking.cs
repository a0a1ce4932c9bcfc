using System;
using System.Collections.Generic;
using System.Linq;

namespace NorneRel.Utilities
{
    /// <summary>Ranks items by a key, highest first, and rebuilds each item with its rank (1 is the top).</summary>
    public static class Ranking
    {
        /// <summary>Standard ranking: equal keys share a rank and the next rank skips, e.g. 50, 50, 40 rank 1, 1, 3.</summary>
        public static IEnumerable<TResult> RankByDescending<T, TKey, TResult>(this IEnumerable<T> source, Func<T, TKey> key, Func<T, int, TResult> withRank)
        {
            return rank(source, key, withRank, false);
        }

        /// <summary>Dense ranking: equal keys share a rank and the next rank follows on, e.g. 50, 50, 40 rank 1, 1, 2.</summary>
        public static IEnumerable<TResult> DenseRankByDescending<T, TKey, TResult>(this IEnumerable<T> source, Func<T, TKey> key, Func<T, int, TResult> withRank)
        {
            return rank(source, key, withRank, true);
        }

        private static IEnumerable<TResult> rank<T, TKey, TResult>(IEnumerable<T> source, Func<T, TKey> key, Func<T, int, TResult> withRank, bool dense)
        {
            int position = 0, rank = 0, distinct = 0;
            TKey previous = default(TKey);
            foreach (T item in source.OrderByDescending(key).ToList())
            {
                position++;
                TKey current = key(item);
                if (position == 1 || !EqualityComparer<TKey>.Default.Equals(current, previous))
                {
                    distinct++;
                    rank = dense ? distinct : position;
                }
                previous = current;
                yield return withRank(item, rank);
            }
        }
    }
}
