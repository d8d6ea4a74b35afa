/*
 * Fraction arithmetic on two ints. Operators return new instances and don't reduce their results,
 * so 1/2 + 1/2 gives 4/4. simplify reduces in place through IMath.Simplify, while simplified
 * reduces a copy. Conversions let ints and strings such as "3/4" stand in for fractions, and ToInt
 * turns a fraction back into an integer.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// This is a reference type, so simplify can mutate a fraction shared with callers. The
/// denominator is never checked for zero.
/// </summary>
[System.Serializable]
public class fract {

  public int num;
  public int den;

  public fract(int num, int den)
  {
    this.num = num;
    this.den = den;
  }

  public fract(fract f)
  {
    this.num = f.num;
    this.den = f.den;
  }

  public static fract operator +(fract a, fract b)
  {
    // Cross-multiplies without reducing: 1/2 + 1/3 gives 5/6, and 1/4 + 1/4 gives 8/16.
    return new fract((a.num * b.den) + (b.num * a.den), a.den * b.den);
  }

  public static fract operator *(fract a, fract b)
  {
    return new fract(a.num * b.num, a.den * b.den);
  }

  public static fract operator /(fract a, fract b)
  {
    // Multiplies by the reciprocal, so 1/2 divided by 3/4 gives 4/6.
    return a * inv(b);
  }

  public static fract operator %(fract a, fract b)
  {
    // Scales a copy, so the caller's left operand stays as it was. For example, 3/4 % 1/2 gives
    // 6/8 and then 2/8, which simplifies to 1/4.
    a = new fract(a);
    a.den *= b.den;
    a.num *= b.den;

    return new fract(a.num % (b.num * a.den / b.den), a.den).simplified;
  }

  public static bool operator ==(fract a, fract b)
  {
    return (object)a == null ? (object)b == null : a.Equals(b);
  }

  public static bool operator !=(fract a, fract b)
  {
    return !(a == b);
  }

  public override bool Equals(object obj)
  {
    if (obj == null)
    {
      return false;
    }

    fract f = obj as fract;
    if ((object)f == null)
    {
      return false;
    }

    // Equality compares reduced forms, so 2/4 equals 1/2, and GetHashCode hashes them too.
    return simplified.den == f.simplified.den && simplified.num == f.simplified.num;
  }

  public bool Equals(fract f)
  {
    if ((object)f == null)
    {
      return false;
    }

    return simplified.den == f.simplified.den && simplified.num == f.simplified.num;
  }

  public override int GetHashCode()
  {
    fract reduced = simplified;
    return reduced.num ^ reduced.den;
  }

  public static implicit operator double(fract f)
  {
    return (double)f.num / f.den;
  }

  public static implicit operator fract(int i)
  {
    return new fract(i, 1);
  }

  public static implicit operator fract(string s)
  {
    string[] splittedString = s.Split(new char[] { '/' });
    // Splits on '/'. Text without a slash becomes a whole number over 1, and int.Parse throws on
    // anything non-numeric.
    return new fract(int.Parse(splittedString[0]), splittedString.Length > 1 ? int.Parse(splittedString[1].TrimStart(new char[] { '/' })) : 1);
  }

  public override string ToString()
  {
    return (num.ToString() + "/" + den.ToString());
  }

  public int ToInt()
  {
    // The result is exact only when the reduced denominator is 1, as in 4/2 giving 2. Otherwise it
    // logs and rounds, so 1/3 gives 0.
    if (simplified.den == 1)
    {
      return simplified.num;
    }
    else
    {
      Debug.Log("Rounding fraction to inacurrate integer");
      return Mathf.RoundToInt((float)(double)this);
    }
  }

  public static fract[] IntToFractArray(int[] i)
  {
    return i.Select(n => new fract(n, 1)).ToArray();
  }

  public static fract[] StringToFractArray(string[] s)
  {
    fract[] f = new fract[s.Length];

    for (int i = 0; i < f.Length; i++)
    {
      f[i] = s[i];
    }

    return f;
  }

  public void simplify()
  {
    // The divisor is never negative, so a sign stays where it was: 2/-4 becomes 1/-2.
    fract.FractSimplify(ref this.num, ref this.den);
  }

  public fract simplified
  {
    get {
      fract tmp = new fract(this);
      tmp.simplify();
      return tmp;
    }
  }

  public static fract inv(fract f)
  {
    return new fract(f.den, f.num);
  }

  /// <summary>
  /// Reduces the given instance in place and returns that same instance.
  /// </summary>
  public static fract FractSimplify(fract f)
  {
    int[] num = { f.num, f.den };

    IMath.Simplify(num);

    f.num = num[0];
    f.den = num[1];

    return f;
  }

  public static void FractSimplify(ref int num, ref int den)
  {
    int[] n = { num, den };

    IMath.Simplify(n);

    num = n[0];
    den = n[1];
  }

  public static fract[] MultArray(fract[] array, fract multiplier)
  {
    fract[] res = new fract[array.Length];

    for (int i = 0; i < array.Length; ++i)
    {
      // Each element gets a new product, and the input array and its fractions are left unchanged.
      res[i] = array[i] * multiplier;
    }

    return res;
  }
}
