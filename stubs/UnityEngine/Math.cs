// Stand-in for the Unity engine: vectors, colour, Mathf, Random and animation curves.
using System;
using System.Collections.Generic;

namespace UnityEngine {
  public struct Vector2 {
    public float x, y;

    public Vector2(float x, float y) {
      this.x = x;
      this.y = y;
    }

    public static Vector2 zero => new Vector2(0f, 0f);
    public static Vector2 left => new Vector2(-1f, 0f);
    public static Vector2 right => new Vector2(1f, 0f);
    public static Vector2 down => new Vector2(0f, -1f);
    public static Vector2 up => new Vector2(0f, 1f);

    public static Vector2 operator -(Vector2 v) => new Vector2(-v.x, -v.y);
    public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
  }

  public struct Vector3 {
    public float x, y, z;

    public Vector3(float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public static Vector3 right => new Vector3(1f, 0f, 0f);

    public float sqrMagnitude => x * x + y * y + z * z;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
    public static Vector3 operator *(float f, Vector3 v) => v * f;
    public static Vector3 operator /(Vector3 v, float f) => new Vector3(v.x / f, v.y / f, v.z / f);
    /// <summary>
    /// Compares components exactly. Unity's == counts vectors as equal when their difference is
    /// shorter than 1e-5, so values that differ only by rounding compare unequal here but equal in
    /// Unity.
    /// </summary>
    public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object other) => other is Vector3 v && this == v;
    public override int GetHashCode() => HashCode.Combine(x, y, z);

    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime) {
      return SmoothDamp(current, target, ref currentVelocity, smoothTime, Mathf.Infinity, Time.deltaTime);
    }

    /// <summary>
    /// A critically damped spring towards target, solved exactly over deltaTime, stiff enough to be
    /// within a few percent of the target after smoothTime; the distance it works on is capped at
    /// maxSpeed * smoothTime.
    /// </summary>
    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime) {
      // Unity's SmoothDamp uses a spring rate of 2 / smoothTime with an approximated exponential,
      // and it stops the result from passing target. This stub uses 6 / smoothTime, has no such
      // check, settles faster and can overshoot when currentVelocity carries past target.
      smoothTime = Mathf.Max(0.0001f, smoothTime);
      float omega = 6f / smoothTime;
      Vector3 offset = current - target;
      float maxOffset = maxSpeed * smoothTime;
      if (offset.sqrMagnitude > maxOffset * maxOffset)
        offset = offset * (maxOffset / Mathf.Sqrt(offset.sqrMagnitude));
      Vector3 drive = (currentVelocity + omega * offset) * deltaTime;
      float decay = (float)Math.Exp(-omega * deltaTime);
      currentVelocity = (currentVelocity - omega * drive) * decay;
      return target + (offset + drive) * decay;
    }
  }

  public struct Color {
    public float r, g, b, a;

    public static Color black => new Color { a = 1f };
  }

  public static class Mathf {
    public const float PI = (float)Math.PI;
    public const float Infinity = float.PositiveInfinity;

    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static float Abs(float f) => Math.Abs(f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    public static float Sqrt(float f) => (float)Math.Sqrt(f);

    /// <summary>t wrapped into 0..length.</summary>
    public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
  }

  public static class Random {
    static System.Random generator = new System.Random();

    public static int seed { set => generator = new System.Random(value); }

    /// <summary>0 to 1.</summary>
    public static float value => (float)generator.NextDouble();

    /// <summary>min to max, max excluded.</summary>
    public static int Range(int min, int max) => generator.Next(min, max);
  }

  public struct Keyframe {
    public float time, value, inTangent, outTangent;

    public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

    public Keyframe(float time, float value, float inTangent, float outTangent) {
      this.time = time;
      this.value = value;
      this.inTangent = inTangent;
      this.outTangent = outTangent;
    }
  }

  /// <summary>Keys sorted by time; between two keys a cubic Hermite segment, outside them the end key's value.</summary>
  public class AnimationCurve {
    List<Keyframe> list = new List<Keyframe>();

    public Keyframe[] keys {
      get => list.ToArray();
      set => list = new List<Keyframe>(value);
    }

    /// <summary>The new key's index, or -1 where a key has that time already.</summary>
    public int AddKey(Keyframe key) {
      if (list.Exists(k => k.time == key.time))
        return -1;
      int index = list.FindIndex(k => k.time > key.time);
      if (index < 0)
        index = list.Count;
      list.Insert(index, key);
      return index;
    }

    public void RemoveKey(int index) => list.RemoveAt(index);

    /// <summary>Replaces the key at index; a key moved onto another's time keeps its old time. Returns its new index.</summary>
    public int MoveKey(int index, Keyframe key) {
      var old = list[index];
      list.RemoveAt(index);
      if (list.Exists(k => k.time == key.time))
        key.time = old.time;
      return AddKey(key);
    }

    public float Evaluate(float time) {
      if (list.Count == 0)
        return 0f;
      if (time <= list[0].time)
        return list[0].value;
      int next = list.FindIndex(k => k.time > time);
      if (next < 0)
        return list[list.Count - 1].value;
      Keyframe a = list[next - 1], b = list[next];
      float span = b.time - a.time;
      float s = (time - a.time) / span;
      float s2 = s * s, s3 = s2 * s;
      return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * span * a.outTangent
           + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * span * b.inTangent;
    }
  }
}
