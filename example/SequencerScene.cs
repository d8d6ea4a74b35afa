/*
 * Drives the scripts the way the engine would, for a scene of three tracks. The constructor
 * creates every game object, wires the scripts' fields, loads the scene and runs a first frame.
 * Run turns one text command into mouse messages, a field edit or idle frames. Each of these goes
 * to EngineLoop.Frame as input, so it lands between Start and Update. Buttons and fields are kept
 * by name for the commands; toggles and handles are found through the tracks and the editor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The engine's part: builds the scene as the editor's scene would, loads it, then runs frames on the
/// simulated clock and delivers typed mouse and field input to the scripts.
/// </summary>
public class SequencerScene {
  public readonly MusicManager music;
  public readonly GridEditor editor;
  public readonly GridTrack[] tracks;
  public readonly InterpolatorHandle interpolator;
  /// <summary>
  /// Keyed by the command's field name. The stub InputField raises no end-edit event, so the paired
  /// handler is called by hand after the text is set. The field "tempo" is separate from the button
  /// "tempo".
  /// </summary>
  readonly Dictionary<string, (InputField field, Action endEdit)> fields = new Dictionary<string, (InputField, Action)>();
  readonly Dictionary<string, GameObject> buttons = new Dictionary<string, GameObject>();

  public SequencerScene(bool metronome) {
    // The engine's script list, clocks and mouse are static. They are reset before any object
    // exists, so scripts from an earlier scene get no more messages.
    EngineLoop.NewScene();
    var camera = new GameObject("camera");
    // The first camera attached becomes Camera.main, which MoveMouse projects through. At 100
    // pixels a unit around (960, 540), world (1, -1) lands on screen (160, 240).
    camera.AddComponent<Camera>();
    camera.transform.position = new Vector3(9f, 2f, -10f);

    // MusicManager is built first, so that its Start runs before the tracks' Start.
    music = new GameObject("music").AddComponent<MusicManager>();
    music.m_tempo = 120;
    music.grooveGridLength = 4;
    music.m_channelCount = 3;
    music.m_sourceCount = 4;
    music.m_metronomeClip = new AudioClip { name = "click" };
    music.useMetronome = metronome;
    // With both tangents 1, the stub's Hermite terms cancel to value = time on 0..1, a straight
    // line.
    music.grooveCurve = new AnimationCurve { keys = new[] { new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f) } };

    var grid = new GameObject("grid");
    grid.AddComponent<LineRenderer>();
    editor = grid.AddComponent<GridEditor>();
    editor.musicManager = music;
    editor.gridLength = 16;
    // Flat tangents give 1.5 at 1 and 0.5 at 64, 1.0 at the midpoint 32.5, and the end values
    // outside that range.
    editor.objectNumberToScale = new AnimationCurve { keys = new[] { new Keyframe(1f, 1.5f), new Keyframe(64f, 0.5f) } };
    editor.tempoDisplay = Field("tempo", editor.ChangeTempo);
    editor.beatCountDisplay = Field("beats", editor.ChangeBeatCount);
    editor.beatSubdivDisplay = Field("subdiv", editor.ChangeBeatSubdiv);
    // Prefabs stay outside the scene, so their scripts get no Awake, Start or messages; only their
    // Instantiate copies do.
    editor.gridHandlePrefab = Prefab<GridHandle>("handle");
    editor.gridTogglePrefab = Prefab<GridToggle>("toggle");
    // Reads gridWorldOffset and gridWorldWidth before any Awake has run. The grid sits at the
    // origin, so these local positions are world positions too.
    editor.firstHandle = Child("first", grid.transform, editor.gridWorldOffset);
    editor.lastHandle = Child("last", grid.transform, editor.gridWorldOffset + Vector3.right * editor.gridWorldWidth);

    string[] names = { "kick", "snare", "hat" };
    tracks = new GridTrack[names.Length];
    for (int i = 0; i < names.Length; i++) {
      tracks[i] = Child(names[i], grid.transform, new Vector3(0f, 3f - i, 0f)).AddComponent<GridTrack>();
      tracks[i].clip = new AudioClip { name = names[i] };
      tracks[i].channel = i;
      tracks[i].pattern = new Pattern("", 0, new List<Note>());
    }

    var tempo = Button<TempoHandle>("tempo", new Vector3(1f, -1f, 0f));
    tempo.editor = editor;
    tempo.inputField = editor.tempoDisplay;
    Button<ClearHandle>("clear", new Vector3(3f, -1f, 0f)).editor = editor;

    var rotator = new GameObject("rotator");
    rotator.transform.position = new Vector3(14f, -1f, 0f);
    interpolator = Button<InterpolatorHandle>("interpolator", rotator.transform.position);
    // The parent setter keeps the world position, so the interpolator ends at local zero on the
    // rotator.
    interpolator.transform.parent = rotator.transform;
    interpolator.editor = editor;
    interpolator.rotator = rotator.transform;
    interpolator.smoothTime = 0.05f;
    for (int slot = 0; slot < 4; slot++) {
      var store = Button<GridGrooveStoreButton>("store " + slot, new Vector3(5f + slot, -1f, 0f));
      store.editor = editor;
      store.interpolator = interpolator;
      store.storeId = slot;
    }

    EngineLoop.LoadScene();
    // This frame first sets Time.deltaTime, which Frames divides by: 1/60 s unless a script sets
    // Application.targetFrameRate. Start runs here in creation order.
    EngineLoop.Frame();
  }

  InputField Field(string name, Action endEdit) {
    var field = new GameObject(name).AddComponent<InputField>();
    field.image = field.gameObject.AddComponent<Image>();
    fields[name] = (field, endEdit);
    return field;
  }

  static T Prefab<T>(string name) where T : Component, new() {
    var prefab = EngineLoop.Prefab(name);
    prefab.AddComponent<SpriteRenderer>();
    return prefab.AddComponent<T>();
  }

  static GameObject Child(string name, Transform parent, Vector3 localPosition) {
    var child = new GameObject(name);
    child.transform.parent = parent;
    child.transform.localPosition = localPosition;
    return child;
  }

  T Button<T>(string name, Vector3 position) where T : Component, new() {
    var button = new GameObject(name);
    button.transform.position = position;
    button.AddComponent<SpriteRenderer>();
    buttons[name] = button;
    return button.AddComponent<T>();
  }

  /// <summary>Runs one command of the start's input; see README.md.</summary>
  public void Run(string line) {
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith("#"))
      return;
    Console.WriteLine("> " + string.Join(" ", words));
    int next = 1;
    switch (words[0]) {
      case "click":
        Click(Target(words, ref next));
        break;
      case "drag":
        var target = Target(words, ref next);
        // The two words after the target are world x and y. z is kept from the target.
        Drag(target, new Vector3(Number(words[next]), Number(words[next + 1]), target.transform.position.z));
        break;
      case "paint":
        var crossed = new List<GameObject>();
        while (next < words.Length)
          crossed.Add(Target(words, ref next));
        Paint(crossed);
        break;
      case "type":
        var (field, endEdit) = fields[words[1]];
        // Text and handler run in one frame's input phase, so that frame's Update already sees the
        // new value.
        EngineLoop.Frame(() => {
          field.text = string.Join(" ", words.Skip(2));
          endEdit();
        });
        break;
      case "wait":
        RunFrames(Number(words[1]));
        break;
      case "show":
        Show();
        break;
      default:
        Console.WriteLine("unknown command: " + words[0]);
        break;
    }
  }

  static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

  GameObject Target(string[] words, ref int next) {
    // next moves past the kind word here. The default case steps back one to use that word as a
    // button name, as in "click clear".
    switch (words[next++]) {
      case "toggle":
        var name = words[next++];
        var track = tracks.First(t => t.name == name);
        return track.toggles[int.Parse(words[next++])].gameObject;
      case "handle":
        int id = int.Parse(words[next++]);
        return editor.GetComponentsInChildren<GridHandle>().First(h => h.handleId == id).gameObject;
      case "store":
        return buttons["store " + words[next++]];
      default:
        return buttons[words[next - 1]];
    }
  }

  static void MoveMouse(Vector3 world) => Input.mousePosition = Camera.main.WorldToScreenPoint(world);

  static void Press(GameObject target) {
    // Pointer and OnMouseEnter come before the button goes down, so the object is under the
    // pointer when OnMouseDown arrives.
    MoveMouse(target.transform.position);
    target.SendMessage("OnMouseEnter");
    Input.SetMouseButton(true);
    target.SendMessage("OnMouseDown");
  }

  /// <summary>
  /// Up goes to the pressed object, up-as-button too when the mouse is still over it (over is null
  /// where it is over nothing); then the mouse leaves.
  /// </summary>
  static void Release(GameObject pressed, GameObject over) {
    // Releasing first makes GetMouseButtonUp true for the rest of this frame, including Update.
    Input.SetMouseButton(false);
    pressed.SendMessage("OnMouseUp");
    if (over == pressed)
      pressed.SendMessage("OnMouseUpAsButton");
    (over ?? pressed).SendMessage("OnMouseExit");
  }

  static void Click(GameObject target) {
    EngineLoop.Frame(() => Press(target));
    EngineLoop.Frame(() => Release(target, target));
  }

  /// <summary>
  /// The mouse moves to the point over half a second, then holds there for a second so what follows
  /// it settles; a drag event each frame. The release is over the target if it stands within a
  /// quarter unit of the point.
  /// </summary>
  static void Drag(GameObject target, Vector3 to) {
    var from = target.transform.position;
    EngineLoop.Frame(() => Press(target));
    // At 60 frames a second, moving = round(0.5 × 60) = 30 and frames = 30 + 60 = 90.
    int moving = Frames(0.5f), frames = moving + Frames(1f);
    for (int frame = 1; frame <= frames; frame++) {
      // Frame 15 gives 0.5, the halfway point; frames 30 to 90 hold at the destination.
      float along = Math.Min(1f, (float)frame / moving);
      EngineLoop.Frame(() => {
        MoveMouse(from + (to - from) * along);
        target.SendMessage("OnMouseDrag");
      });
    }
    // 0.0625 is 0.25 squared. The position is wherever the scripts left the target after the drag.
    var over = (target.transform.position - to).sqrMagnitude < 0.0625f;
    EngineLoop.Frame(() => Release(target, over ? target : null));
  }

  static void Paint(List<GameObject> crossed) {
    // Needs at least one target, since crossed[0] throws on an empty list. A single target runs no
    // crossing frames and acts as a click.
    var first = crossed[0];
    EngineLoop.Frame(() => Press(first));
    for (int i = 1; i < crossed.Count; i++) {
      var (left, entered) = (crossed[i - 1], crossed[i]);
      EngineLoop.Frame(() => {
        left.SendMessage("OnMouseExit");
        MoveMouse(entered.transform.position);
        entered.SendMessage("OnMouseEnter");
        // OnMouseDrag goes to the pressed object, not the one under the pointer.
        first.SendMessage("OnMouseDrag");
      });
    }
    // Up-as-button fires only when the path ends where it began. OnMouseExit goes to the last
    // object crossed.
    EngineLoop.Frame(() => Release(first, crossed[crossed.Count - 1]));
  }

  static int Frames(float seconds) => (int)Math.Round(seconds / Time.deltaTime);

  static void RunFrames(float seconds) {
    for (int frame = Frames(seconds); frame > 0; frame--)
      EngineLoop.Frame();
  }

  void Show() {
    Console.WriteLine($"tempo {editor.tempoDisplay.text} beats {editor.beatCountDisplay.text} subdiv {editor.beatSubdivDisplay.text}");
    foreach (var track in tracks)
      Console.WriteLine($"{track.name,-6}{string.Concat(track.toggles.Select(t => t.isToggled ? 'x' : '.'))}");
    // Handles come in hierarchy order as id:local x, to at most three decimals, with * when
    // active. Invariant keeps the decimal point a dot.
    var handles = editor.GetComponentsInChildren<GridHandle>()
      .Select(h => FormattableString.Invariant($"{h.handleId}:{h.transform.localPosition.x:0.###}{(h.isActive ? "*" : "")}"));
    Console.WriteLine("handles " + string.Join(" ", handles));
  }
}
