// Stand-in for the Unity engine: input, time, application settings, logging and attributes.
using System;

namespace UnityEngine {
  /// <summary>The mouse as the start sets it; a release shows in GetMouseButtonUp until the frame ends.</summary>
  public static class Input {
    static bool held, released;

    public static Vector3 mousePosition { get; set; }

    public static bool GetMouseButton(int button) => button == 0 && held;

    public static bool GetMouseButtonUp(int button) => button == 0 && released;

    /// <summary>Not an engine API: the start presses (true) or releases (false) the left button.</summary>
    public static void SetMouseButton(bool down) {
      released |= held && !down;
      held = down;
    }

    internal static void EndFrame() => released = false;
  }

  public static class Time {
    public static float deltaTime { get; internal set; }
  }

  public enum LogType { Error, Assert, Warning, Log, Exception }

  public enum StackTraceLogType { None, ScriptOnly, Full }

  public static class Application {
    public static int targetFrameRate = -1;

    /// <summary>Debug.Log prints no stack trace here, so there is none to set.</summary>
    public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
  }

  public static class Debug {
    public static void Log(object message) => Console.Error.WriteLine(message);
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class HeaderAttribute : Attribute {
    public HeaderAttribute(string header) { }
  }
}
