/*
 * Adds a helper that appends to a list-valued dictionary entry, creating the list on first use,
 * and an in-place random shuffle for any indexed list.
 */
using System;
using System.Collections.Generic;

public static class Extensions {

  private static Random rng = new Random();

  public static void ListAdd<T, U>(this Dictionary<T, List<U>> dictionary, T key, U value)
  {
    List<U> values;

    if (dictionary.TryGetValue(key, out values))
    {
      values.Add(value);
    }
    else
    {
      values = new List<U>();
      values.Add(value);

      dictionary.Add(key, values);
    }
  }

  public static void Shuffle<T>(this IList<T> list)
  {
    int n = list.Count;

    while (n > 1)
    {
      n--;

      // Swaps position n with a random index from 0 to n inclusive, so an item may stay put; lists
      // of 0 or 1 items are left unchanged.
      int k = Extensions.rng.Next(n + 1);

      T value = list[k];
      list[k] = list[n];
      list[n] = value;
    }
  }
}
