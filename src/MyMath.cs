/*
 * Random integers shaped by a caller-supplied curve, and a recursive factorial that returns 1 for
 * any n below 2.
 */
using System;
using UnityEngine;

public static class MyMath {
  public static int RandomNumber(int _min, int _max, Func<float, float> _curve)
  {
    float value = UnityEngine.Random.value;
    value = _curve(value);

    return Mathf.FloorToInt(Mathf.Lerp(_min, _max, value));
  }

  public static int Factorial(int n)
  {
    if (n < 2)
      return 1;

    return n * Factorial(n - 1);
  }
}
