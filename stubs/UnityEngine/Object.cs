// Stand-in for the Unity engine: objects, game objects, components and the transform hierarchy.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public class Object {
    public virtual string name { get; set; }

    /// <summary>A copy of the original's game object with its components and children, under parent.</summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Object {
      return EngineLoop.Clone(original, parent);
    }

    /// <summary>The game object and its children leave the scene at the end of the frame.</summary>
    public static void Destroy(Object obj) {
      EngineLoop.Destroy((GameObject)obj);
    }
  }

  public sealed class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    internal readonly bool inScene;

    public GameObject(string name) : this(name, true) { }

    internal GameObject(string name, bool inScene) {
      this.name = name;
      this.inScene = inScene;
      transform = AddComponent<Transform>();
    }

    public Transform transform { get; }

    public T AddComponent<T>() where T : Component, new() {
      return (T)EngineLoop.Attach(this, new T(), true);
    }

    public T GetComponent<T>() {
      return components.OfType<T>().FirstOrDefault();
    }

    /// <summary>Calls the method of that name on every script of this object that has one.</summary>
    public void SendMessage(string methodName) {
      foreach (var script in components.OfType<MonoBehaviour>().ToList())
        EngineLoop.Send(script, methodName);
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() {
      return gameObject.GetComponent<T>();
    }

    /// <summary>This object's components of type T, then its descendants', depth first.</summary>
    public T[] GetComponentsInChildren<T>() {
      var found = new List<T>();
      Collect(transform, found);
      return found.ToArray();
    }

    static void Collect<T>(Transform t, List<T> found) {
      found.AddRange(t.gameObject.components.OfType<T>());
      foreach (var child in t.children)
        Collect(child, found);
    }
  }

  public class Behaviour : Component { }

  public class MonoBehaviour : Behaviour {
    internal bool awoken, started, destroyed;
  }

  /// <summary>Translation only: a world position is the parent's plus the local one.</summary>
  public class Transform : Component {
    Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition { get; set; }

    public Vector3 position {
      get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
      set => localPosition = parentTransform == null ? value : value - parentTransform.position;
    }

    /// <summary>Setting the parent keeps the world position.</summary>
    public Transform parent {
      get => parentTransform;
      set {
        var world = position;
        parentTransform?.children.Remove(this);
        parentTransform = value;
        parentTransform?.children.Add(this);
        position = world;
      }
    }

    public Vector3 TransformPoint(Vector3 point) => position + point;

    public Vector3 InverseTransformPoint(Vector3 point) => point - position;
  }
}
