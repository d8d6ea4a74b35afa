// Stand-in for the Unity engine: its player loop on a simulated clock. Not an engine API: the start
// calls it to load the scene it built and to run frames, delivering input between Start and Update.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public static class EngineLoop {
    static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
    static readonly List<GameObject> doomed = new List<GameObject>();
    static bool loaded;

    /// <summary>Empties the scene and sets the clocks and the mouse back to their start.</summary>
    public static void NewScene() {
      scripts.Clear();
      doomed.Clear();
      loaded = false;
      Camera.main = null;
      AudioSettings.dspTime = 0;
      Input.mousePosition = Vector3.zero;
      Input.SetMouseButton(false);
      Input.EndFrame();
    }

    /// <summary>A prefab: an object outside the scene, which gets no messages; its copies are in the scene.</summary>
    public static GameObject Prefab(string name) => new GameObject(name, false);

    /// <summary>Awake for every script built so far, in the order they were created.</summary>
    public static void LoadScene() {
      loaded = true;
      foreach (var script in scripts.ToList())
        Awake(script);
    }

    /// <summary>
    /// One frame: Start for scripts not yet started, the input, Update, then the destroyed objects
    /// leave and the clocks advance by a frame of Application.targetFrameRate (60 when unset).
    /// </summary>
    public static void Frame(Action input = null) {
      double frame = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
      Time.deltaTime = (float)frame;
      foreach (var script in scripts.ToList())
        Start(script);
      input?.Invoke();
      foreach (var script in scripts.ToList()) {
        Start(script);
        Send(script, "Update");
      }
      Input.EndFrame();
      foreach (var gameObject in doomed)
        Remove(gameObject.transform);
      doomed.Clear();
      AudioSettings.dspTime += frame;
    }

    internal static Component Attach(GameObject gameObject, Component component, bool awake) {
      component.gameObject = gameObject;
      gameObject.components.Add(component);
      if (!gameObject.inScene)
        return component;
      if (component is Camera camera && Camera.main == null)
        Camera.main = camera;
      if (component is MonoBehaviour script) {
        scripts.Add(script);
        if (awake && loaded)
          Awake(script);
      }
      return component;
    }

    internal static void Destroy(GameObject gameObject) => doomed.Add(gameObject);

    static void Remove(Transform transform) {
      transform.parent?.children.Remove(transform);
      foreach (var script in transform.gameObject.components.OfType<MonoBehaviour>()) {
        script.destroyed = true;
        scripts.Remove(script);
      }
      foreach (var child in transform.children.ToList())
        Remove(child);
    }

    static void Awake(MonoBehaviour script) {
      if (script.awoken)
        return;
      script.awoken = true;
      Send(script, "Awake");
    }

    static void Start(MonoBehaviour script) {
      if (script.started || script.destroyed)
        return;
      script.started = true;
      Send(script, "Start");
    }

    /// <summary>Message methods are found by name, private ones too; an exception is logged, as the engine does.</summary>
    internal static void Send(MonoBehaviour script, string message) {
      if (script.destroyed)
        return;
      var method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
      try {
        method?.Invoke(script, null);
      }
      catch (TargetInvocationException e) {
        Debug.Log(e.InnerException);
      }
    }

    /// <summary>
    /// Copies the original's game object, its components and children. Fields are copied as the
    /// engine serializes them (public and not [NonSerialized]); references into the copied
    /// hierarchy point at the copies. Each copy's Awake runs once all of it exists.
    /// </summary>
    internal static T Clone<T>(T original, Transform parent) where T : Object {
      var copies = new Dictionary<Object, Object>();
      var root = original is Component component ? component.gameObject : (GameObject)(Object)original;
      var copy = CopyTree(root, parent, copies);
      foreach (var pair in copies)
        if (pair.Key is Component from && !(from is Transform))
          CopyFields(from, (Component)pair.Value, copies);
      if (loaded)
        foreach (var script in copy.transform.GetComponentsInChildren<MonoBehaviour>())
          Awake(script);
      return (T)copies[original];
    }

    static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> copies) {
      var copy = new GameObject(original.name);
      copies[original] = copy;
      copies[original.transform] = copy.transform;
      copy.transform.parent = parent;
      copy.transform.localPosition = original.transform.localPosition;
      foreach (var component in original.components.Where(c => !(c is Transform)))
        copies[component] = Attach(copy, (Component)Activator.CreateInstance(component.GetType()), false);
      foreach (var child in original.transform.children)
        CopyTree(child.gameObject, copy.transform, copies);
      return copy;
    }

    static void CopyFields(Component from, Component to, Dictionary<Object, Object> copies) {
      for (var type = from.GetType(); type != typeof(Component); type = type.BaseType) {
        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
          if (field.IsDefined(typeof(NonSerializedAttribute), false))
            continue;
          var value = field.GetValue(from);
          if (value is Object reference && copies.TryGetValue(reference, out var copied))
            value = copied;
          field.SetValue(to, value);
        }
      }
    }
  }
}
