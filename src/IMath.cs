using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Integer helpers for fractions, plus random splitting of a whole into pieces drawn from a base
/// set.
/// </summary>
public static class IMath {
  /// <summary>
  /// Divides every entry by their common GCD in place, e.g. {6, 4} becomes {3, 2}.
  /// </summary>
  public static void Simplify(int[] pNumbers)
  {
    int f = IMath.GCD(pNumbers);

    for (int i = 0; i < pNumbers.Length; ++i)
    {
      pNumbers[i] = pNumbers[i] / f;
    }
  }

  public static int GCD(int pA, int pB)
  {
    // Works for either sign and returns a divisor that is never negative, so Simplify keeps signs.
    while (pB != 0)
    {
      int r = pA % pB;
      pA = pB;
      pB = r;
    }

    return System.Math.Abs(pA);
  }

  public static int GCD(int[] pArgs)
  {
    // Aggregate throws on an empty array.
    return pArgs.Aggregate((gcd, arg) => GCD(gcd, arg));
  }

  public static int LCM(int pA, int pB)
  {
    // The product is computed before dividing, so large operands can overflow int.
    return (pA * pB) / IMath.GCD(pA, pB);
  }

  public static int LCM(int[] pArgs)
  {
    return pArgs.Aggregate((gcd, arg) => LCM(gcd, arg));
  }

  /// Split a whole into a list of pieces.
  /// 
  /// <param name="pWhole">The number to split.</param>
  /// <param name="pPieces">The base set of numbers to use when splitting.</param>
  /// <param name="rSplitted">The resulting splitted list of pieces.</param>
  /// <param name="rStatus">
  /// The success status of the split.<br/>
  /// - 1: The split has succeeded.<br/>
  /// - -1: The split was recursive, but the last iteration has failed.<br/>
  /// - -2: The split was not fully recursive, but has failed.
  /// </param>

  private static void SplitRecursive(int pWhole, int[] pPieces, ref List<int> rSplitted, ref int rStatus, int pDbg_RecursionLvl = 0)
  {
    int r = -1;
    int n;
    List<int> ps = pPieces.ToList();

    while (rStatus != 1)
    {
      // Once the shared limiter runs out, or after a top-level failure, the remaining whole itself
      // is offered as a piece, so the loop can finish.
      if (OverflowControl() || rStatus == -2)
      {
        ps.Add(pWhole);
      }

      if (ps.Count <= 0)
      {
        rStatus = -1;

        if (rSplitted.Count > 0)
        {
          rSplitted.RemoveAt(rSplitted.Count - 1);
        }
        else
        {
          rStatus = -2;
          continue;
        }

        return;
      }

      n = pWhole;
      // Random.Range with int arguments excludes the upper bound, so r is always a valid index.
      r = UnityEngine.Random.Range(0, ps.Count);
      n -= ps[r];

      if (n == 0)
      {
        rSplitted.Add(ps[r]);
        ps.RemoveAt(r);
        rStatus = 1;
      }
      else if (n < 0)
      {
        ps.RemoveAt(r);
        rStatus = -1;
      }
      else
      {
        rSplitted.Add(ps[r]);
        ps.RemoveAt(r);
        SplitRecursive(n, pPieces, ref rSplitted, ref rStatus, pDbg_RecursionLvl + 1);
      }
    }
  }

  /// <summary>
  /// Same search as SplitRecursive, but pieces are drawn by weight. The fallback whole gets weight
  /// 100 so it dominates.
  /// </summary>
  private static void WeightedSplitRecursive(int pWhole, int[] pPieces, float[] pWeights, ref List<int> rSplitted, ref int rStatus, int pDbg_RecursionLvl = 0)
  {
    int r = -1;
    int n;
    List<int> ps = pPieces.ToList();
    List<float> pw = pWeights.ToList();

    while (rStatus != 1)
    {
      if (OverflowControl() || rStatus == -2)
      {
        ps.Add(pWhole);
        pw.Add(100f);
      }

      if (ps.Count <= 0)
      {
        rStatus = -1;

        if (rSplitted.Count > 0)
        {
          rSplitted.RemoveAt(rSplitted.Count - 1);
        }
        else
        {
          rStatus = -2;
          continue;
        }

        return;
      }

      n = pWhole;
      r = WeightedRandomId(pw);
      n -= ps[r];

      if (n == 0)
      {
        rSplitted.Add(ps[r]);
        ps.RemoveAt(r);
        pw.RemoveAt(r);
        rStatus = 1;
      }
      else if (n < 0)
      {
        ps.RemoveAt(r);
        pw.RemoveAt(r);
        rStatus = -1;
      }
      else
      {
        rSplitted.Add(ps[r]);
        ps.RemoveAt(r);
        pw.RemoveAt(r);
        WeightedSplitRecursive(n, pPieces, pWeights, ref rSplitted, ref rStatus, pDbg_RecursionLvl + 1);
      }
    }
  }

  public static List<fract> Split(fract pWhole, fract[] pPieces, int seed = 0, float[] weights = null)
  {
    // With a single piece there is a shortcut: for example 7/4 split by 1/2 gives 1/2, 1/2, 1/2,
    // 1/4. An exact multiple falls through to the general search.
    if (pPieces.Length == 1)
    {
      fract r = pWhole % pPieces[0];

      if (r != 0)
      {
        List<fract> res = new List<fract>();

        for (int i = 0; i < pWhole / pPieces[0] - 1; i++)
          res.Add(pPieces[0]);

        res.Add(r);

        return res;
      }
    }

    // Reset per call because the limiter is a shared static counter.
    mOverflowLimiter = 100;
    // Seeding the global generator makes splits repeatable for a given seed, but it also resets
    // the random state for every other user.
    UnityEngine.Random.seed = seed;
    int s = 0;
    int[] ints = new int[pPieces.Length];
    List<int> out_split = new List<int>();

    for (int i = 0; i < pPieces.Length; i++)
    {
      ints[i] = pPieces[i].den;
    }

    // Scales everything by the LCM of the piece denominators and the whole's so the search runs on
    // integers. For example, pieces 1/2 and 1/3 give d = 6, so they become 3 and 2.
    int d = LCM(LCM(ints), pWhole.den);

    for (int i = 0; i < pPieces.Length; i++)
    {
      ints[i] = (pPieces[i] * d).ToInt();
    }

    int num = (pWhole * d).ToInt();

    if (weights != null)
    {
      WeightedSplitRecursive(num, ints, weights, ref out_split, ref s);
    }
    else
    {
      SplitRecursive(num, ints, ref out_split, ref s);
    }

    List<fract> splitResult = new List<fract>();
    out_split.ForEach(i => splitResult.Add(new fract(i, d).simplified));

    return splitResult;
  }

  /// <summary>
  /// Splits pWhole with pPieces[0], then splits each result with the next level, collecting only
  /// the pieces produced by the deepest level.
  /// </summary>
  public static void MultisplitRecursive(fract pWhole, fract[][] pPieces, ref List<fract> rSplitted, int pDepth = 0)
  {
    if (pDepth < pPieces.Length)
    {
      List<fract> splitted = IMath.Split(pWhole, pPieces[pDepth]);

      for (int i = 0; i < splitted.Count; i++)
      {
        if (pDepth < pPieces.Length - 1)
        {
          IMath.MultisplitRecursive(splitted[i], pPieces, ref rSplitted, pDepth + 1);
        }
        else
        {
          rSplitted.Add(splitted[i]);
        }
      }
    }
  }

  /// <summary>
  /// Decremented on every loop step by OverflowControl. Split resets it to 100.
  /// </summary>
  public static int mOverflowLimiter = 15;

  public static T WeightedRandom<T>(Dictionary<T, float> d)
  {
    float total = 0f;

    foreach (KeyValuePair<T, float> i in d)
    {
      total += i.Value;
    }

    // Picks a key with probability proportional to its value. Random.value can equal 1, and in
    // that case nothing matches and default(T) is returned.
    float vRandom = UnityEngine.Random.value * total;
    total = 0f;

    foreach (KeyValuePair<T, float> i in d)
    {
      total += i.Value;

      if (vRandom < total)
      {
        return i.Key;
      }
    }

    return default(T);
  }

  public static T BestMatch<T>(Dictionary<T, float> d)
  {
    // Throws on an empty dictionary.
    var bestMatch = d.OrderByDescending(i => i.Value).ToList().First();

    return bestMatch.Key;
  }

  /// Choose a random element within a list, with provided weights. 
  /// See http://en.wikipedia.org/wiki/Fitness_proportionate_selection for more information.
  /// 
  /// <param name="w">Liste des poids à utiliser.</param>
  /// <returns>l'index de l'élément sélectionné.</returns>
  public static int WeightedRandomId(List<float> w)
  {
    Dictionary<int, float> d = new Dictionary<int, float>();

    for (int i = 0; i < w.Count; i++)
    {
      d.Add(i, w[i]);
    }

    return IMath.WeightedRandom<int>(d);
  }

  /// Return the signed angle between the two given vector.
  /// 
  /// <param name="v">The first vector.</param>
  /// <param name="v2">The second vector.</param>

  public static float SignedAngle(Vector2 v, Vector2 v2)
  {
    // The difference of atan2 values ranges over (-360, 360), so it is wrapped to [-180, 180).
    return Mathf.Repeat(180 / Mathf.PI * (Mathf.Atan2(v2.y, v2.x) - Mathf.Atan2(v.y, v.x)) + 180, 360) - 180;
  }

  /// Return the signed angle between the given vector and the horizontal Right vector (1, 0).
  /// 
  /// <param name="v">The vector.</param>

  public static float SignedAngle(Vector2 v)
  {
    return 180 / Mathf.PI * (Mathf.Atan2(v.y, v.x) - Mathf.Atan2(0, 1));
  }

  public static bool OverflowControl()
  {
    mOverflowLimiter--;

    return mOverflowLimiter <= 0;
  }
}
