// Stand-in for the Unity engine: the UI components the scripts use.
namespace UnityEngine.EventSystems {
  public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI {
  public class Image : EventSystems.UIBehaviour {
    public Color color;
  }

  /// <summary>The end-edit event is wired by the start, which calls the scene's handler.</summary>
  public class InputField : EventSystems.UIBehaviour {
    public string text = "";
    public Image image;

    public void SetTextWithoutNotify(string input) => text = input;
  }
}
