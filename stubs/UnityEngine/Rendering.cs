// Stand-in for the Unity engine: renderers, materials, shaders and the camera. Nothing is drawn:
// what the scripts set is stored.
using System.Collections.Generic;

namespace UnityEngine {
  public class Material {
    readonly Dictionary<string, float> floats = new Dictionary<string, float>();

    public void SetFloat(string name, float value) => floats[name] = value;
  }

  public class Renderer : Component {
    Material own;

    /// <summary>This renderer's own material.</summary>
    public Material material => own ??= new Material();
  }

  public class SpriteRenderer : Renderer {
    public Color color;
  }

  public class LineRenderer : Renderer {
    public int positionCount;
    Vector3[] positions = new Vector3[0];

    public void SetPositions(Vector3[] points) => positions = (Vector3[])points.Clone();
  }

  public static class Shader {
    static readonly Dictionary<string, float> globals = new Dictionary<string, float>();

    public static void SetGlobalFloat(string name, float value) => globals[name] = value;
  }

  /// <summary>Orthographic: a fixed number of pixels a world unit, the screen's centre on the camera.</summary>
  public class Camera : Behaviour {
    const float PixelsPerUnit = 100f, CentreX = 960f, CentreY = 540f;

    /// <summary>The first camera of the scene.</summary>
    public static Camera main { get; internal set; }

    public Vector3 ScreenToWorldPoint(Vector3 screen) {
      var p = transform.position;
      return new Vector3(p.x + (screen.x - CentreX) / PixelsPerUnit, p.y + (screen.y - CentreY) / PixelsPerUnit, p.z + screen.z);
    }

    public Vector3 WorldToScreenPoint(Vector3 world) {
      var p = transform.position;
      return new Vector3((world.x - p.x) * PixelsPerUnit + CentreX, (world.y - p.y) * PixelsPerUnit + CentreY, world.z - p.z);
    }
  }
}
