/*
 * xUnit tests fixing the behaviour of the fract type and of the IMath and MyMath helpers. They
 * cover arithmetic, implicit conversion from strings and ints, splitting a whole into pieces,
 * weighted and seeded random choice, and integer helpers. UnityEngine.Random's generator is static
 * and shared, so tests run one at a time. This keeps a seeded sequence from being drawn on by
 * another test.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FractionTests {
  [Fact]
  public void ArithmeticParsingToIntAndArrays() {
    Assert.Equal(new fract(5, 6), new fract(1, 2) + new fract(1, 3));
    Assert.Equal(new fract(1, 6), new fract(1, 2) * new fract(1, 3));
    Assert.Equal(new fract(3, 2), new fract(1, 2) / new fract(1, 3));
    fract parsed = "3/4";
    Assert.Equal((3, 4), (parsed.num, parsed.den));
    fract whole = "5";
    Assert.Equal(5, whole.ToInt());
    Assert.Equal(2, new fract(8, 4).ToInt());
    Assert.Equal(new fract[] { 1, 2 }, fract.IntToFractArray(new[] { 1, 2 }));
    Assert.Equal(new fract[] { new fract(1, 2), 2 }, fract.StringToFractArray(new[] { "1/2", "2" }));
    // Each element is multiplied: 1/2 × 1/2 = 1/4 and 2 × 1/2 = 1.
    Assert.Equal(new fract[] { new fract(1, 4), 1 }, fract.MultArray(new[] { new fract(1, 2), 2 }, new fract(1, 2)));
  }

  [Fact]
  public void RemainderLeavesTheLeftOperandAsItWas() {
    // fract can be null, so it is a reference type. An operator that changed its operand in place
    // would change left itself; 3/4 % 1/2 must give 1/4 and leave 3/4.
    var left = new fract(3, 4);
    var rest = left % new fract(1, 2);
    Assert.Equal((1, 4), (rest.num, rest.den));
    Assert.Equal((3, 4), (left.num, left.den));
  }

  [Fact]
  public void EqualityComparesReducedForms() {
    Assert.True(new fract(2, 4) == new fract(1, 2));
    Assert.True(new fract(1, 2) != new fract(1, 3));
    Assert.False(new fract(1, 2).Equals((fract)null));
    Assert.False(new fract(1, 2).Equals((object)"1/2"));
    fract none = null;
    Assert.True(none == null);
    Assert.True(new fract(1, 2) != none);
    // The int 0 converts to fract, and -1/2 must differ from it.
    Assert.True(new fract(-1, 2) != 0);
  }
}

public class SplitTests {
  /// <summary>
  /// Scales each piece and adds the whole parts. With scale 6, halves count 3 and thirds 2, so 12
  /// means the pieces add to exactly 2.
  /// </summary>
  static int Sum(IEnumerable<fract> pieces, int scale) => pieces.Sum(p => (p * scale).ToInt());

  [Fact]
  public void SplitsIntoPiecesOfTheSet() {
    // Three halves make 3/2, and the 1/4 left over comes last.
    var one = IMath.Split(new fract(7, 4), new[] { new fract(1, 2) });
    Assert.Equal(new[] { new fract(1, 2), new fract(1, 2), new fract(1, 2), new fract(1, 4) }, one);

    var several = IMath.Split(2, new[] { new fract(1, 2), new fract(1, 3) }, 7);
    Assert.Equal(12, Sum(several, 6));
    Assert.All(several, p => Assert.True(p == new fract(1, 2) || p == new fract(1, 3)));

    var levels = new List<fract>();
    // The list must hold only the last level's pieces, four quarters, not the halves in between.
    IMath.MultisplitRecursive(1, new[] { new[] { new fract(1, 2) }, new[] { new fract(1, 4) } }, ref levels);
    Assert.Equal(Enumerable.Repeat(new fract(1, 4), 4), levels);
  }

  [Fact]
  public void AnExactMultipleOfOnePieceGoesThroughTheSearch() {
    var whole = new fract(3, 2);
    Assert.Equal(Enumerable.Repeat(new fract(1, 2), 3), IMath.Split(whole, new[] { new fract(1, 2) }));
    // Split must not change the fract it is given.
    Assert.Equal((3, 2), (whole.num, whole.den));
  }

  [Fact]
  public void AWholeThePiecesCannotTileComesBackWhole() {
    // Neither 2/3 nor 3/4 tiles 1, and 3/8 is no multiple of 1/4, so each whole comes back as one
    // piece.
    Assert.Equal(new[] { new fract(1, 1) }, IMath.Split(1, new[] { new fract(2, 3), new fract(3, 4) }));
    Assert.Equal(new[] { new fract(3, 8) }, IMath.Split(new fract(3, 8), new[] { new fract(1, 2), new fract(1, 4) }));
    Assert.Equal(new[] { new fract(1, 1) }, IMath.Split(1, new[] { new fract(2, 3), new fract(3, 4) }, 0, new[] { 1f, 1f }));
  }

  [Fact]
  public void WeightsDecideThePieces() {
    // A zero weight rules halves out, leaving eight quarters for 2.
    var split = IMath.Split(2, new[] { new fract(1, 2), new fract(1, 4) }, 3, new[] { 0f, 1f });
    Assert.Equal(Enumerable.Repeat(new fract(1, 4), 8), split);
  }
}

public class RandomChoiceTests {
  [Fact]
  public void ChoosesByWeightBestMatchCurveAndShuffle() {
    UnityEngine.Random.seed = 1;
    var weights = new Dictionary<string, float> { ["a"] = 0f, ["b"] = 2f, ["c"] = 0f };
    for (int i = 0; i < 50; i++) {
      Assert.Equal("b", IMath.WeightedRandom(weights));
      // With one nonzero weight the result is fixed, so 50 draws must all match.
      Assert.Equal(2, IMath.WeightedRandomId(new List<float> { 0f, 0f, 3f }));
    }
    Assert.Equal("c", IMath.BestMatch(new Dictionary<string, float> { ["a"] = 1f, ["c"] = 5f, ["b"] = 2f }));
    Assert.Equal(0, MyMath.RandomNumber(0, 10, v => 0f));
    // The function maps 0.55 to 5 on the range 0 to 10.
    Assert.Equal(5, MyMath.RandomNumber(0, 10, v => 0.55f));
    Assert.Equal(10, MyMath.RandomNumber(0, 10, v => 1f));
    var list = Enumerable.Range(0, 20).ToList();
    list.Shuffle();
    // Sorting back must give 0..19, so the shuffle neither loses nor repeats an element.
    Assert.Equal(Enumerable.Range(0, 20), list.OrderBy(i => i));
  }
}

public class IntegerHelperTests {
  [Fact]
  public void IntegerAngleAndListHelpers() {
    var numbers = new[] { 6, 4 };
    // Divides in place by the common divisor: 6, 4 becomes 3, 2.
    IMath.Simplify(numbers);
    Assert.Equal(new[] { 3, 2 }, numbers);
    Assert.Equal(90f, IMath.SignedAngle(new UnityEngine.Vector2(1f, 0f), new UnityEngine.Vector2(0f, 1f)), 3);
    // With one vector the result matches the angle measured from (1, 0).
    Assert.Equal(-90f, IMath.SignedAngle(new UnityEngine.Vector2(0f, -1f)), 3);
    Assert.Equal(120, MyMath.Factorial(5));
    Assert.Equal(1, MyMath.Factorial(0));
    var lists = new Dictionary<string, List<int>>();
    lists.ListAdd("a", 1);
    lists.ListAdd("a", 2);
    Assert.Equal(new[] { 1, 2 }, lists["a"]);
  }

  [Fact]
  public void GreatestCommonDivisorAndLeastCommonMultiple() {
    Assert.Equal(6, IMath.GCD(12, 18));
    Assert.Equal(5, IMath.GCD(0, 5));
    Assert.Equal(5, IMath.GCD(5, 0));
    // GCD is positive for a negative input, and a zero input gives the other number.
    Assert.Equal(2, IMath.GCD(-4, 6));
    Assert.Equal(4, IMath.GCD(new[] { 8, 12, 20 }));
    Assert.Equal(12, IMath.LCM(4, 6));
    Assert.Equal(60, IMath.LCM(new[] { 4, 6, 5 }));
  }
}
