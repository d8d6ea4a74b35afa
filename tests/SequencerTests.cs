/*
 * Drives a SequencerScene with text commands (click, paint, drag, type, wait), captures what it
 * prints to the console, and checks the toggle grid, handle positions, field texts and printed
 * note times. Output runs the commands with the console redirected, Notes reduces that text to
 * "time clip" pairs, and Gaps turns those pairs into spacing per clip. Most facts use the scene
 * field built with false; only the metronome fact builds one with true and expects click notes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 1 to 10, driven through the start's scene and commands.</summary>
public class SequencerTests {
  /// <summary>
  /// xUnit creates a new class instance for each fact, so every fact starts from a freshly built
  /// scene.
  /// </summary>
  readonly SequencerScene scene = new SequencerScene(false);

  /// <summary>
  /// Commands run in order against the same scene; the finally block restores the console even if a
  /// command throws, so later facts still print to the real console.
  /// </summary>
  static string Output(SequencerScene scene, params string[] commands) {
    var output = new StringWriter();
    var console = Console.Out;
    Console.SetOut(output);
    try {
      foreach (var command in commands)
        scene.Run(command);
    }
    finally {
      Console.SetOut(console);
    }
    return output.ToString();
  }

  /// <summary>The notes the audio device printed, as "time clip".</summary>
  static List<string> Notes(SequencerScene scene, params string[] commands) {
    // A line such as "note 0.5 click pitch 3 volume 1" becomes "0.5 click"; lines not starting
    // with "note " are dropped.
    return Output(scene, commands).Split('\n').Where(l => l.StartsWith("note "))
      .Select(l => string.Join(" ", l.Split(' ').Skip(1).Take(2))).ToList();
  }

  /// <summary>The gaps between the clip's notes, in seconds.</summary>
  static List<double> Gaps(IEnumerable<string> notes, string clip) {
    // Times are parsed with the invariant culture so "0.25" reads the same in any locale.
    var times = notes.Where(n => n.EndsWith(" " + clip)).Select(n => double.Parse(n.Split(' ')[0], CultureInfo.InvariantCulture)).ToList();
    // Pairing the list with itself shifted by one gives n-1 gaps for n notes, or none for fewer
    // than two; rounding to 3 places lets exact doubles compare equal.
    return times.Zip(times.Skip(1), (a, b) => Math.Round(b - a, 3)).ToList();
  }

  /// <summary>
  /// Renders a track as x for on and . for off, so toggle 3 of 16 gives "...x............"; First
  /// throws if no track has that name.
  /// </summary>
  string Row(string track) => string.Concat(scene.tracks.First(t => t.name == track).toggles.Select(t => t.isToggled ? 'x' : '.'));

  GridHandle[] Handles() => scene.editor.GetComponentsInChildren<GridHandle>();

  float HandleX(int id) => Handles().First(h => h.handleId == id).transform.localPosition.x;

  string[] Fields() => new[] { scene.editor.tempoDisplay.text, scene.editor.beatCountDisplay.text, scene.editor.beatSubdivDisplay.text };

  [Fact]
  public void SceneLoadsWithTheGridAndTheFields() {
    // Four beats of four subdivisions make 16 steps, with one handle between each pair of steps,
    // giving 15.
    Assert.Equal(15, Handles().Length);
    Assert.All(scene.tracks, t => Assert.Equal(16, t.toggles.Length));
    Assert.Equal(new[] { "120", "4", "4" }, Fields());
  }

  [Fact]
  public void ClickingTogglesAndPaintingSetsOrClears() {
    Output(scene, "click toggle kick 3");
    Assert.Equal("...x............", Row("kick"));
    // Clicking kick 3 again turns it back off, and painting from an off toggle sets every toggle
    // it passes over.
    Output(scene, "click toggle kick 3", "paint toggle hat 0 toggle hat 1 toggle hat 2 toggle hat 3");
    Assert.Equal("................", Row("kick"));
    Assert.Equal("xxxx............", Row("hat"));
    // Painting that starts on an on toggle clears instead, while starting on an off one sets
    // toggles and leaves hat 3, already on, unchanged.
    Output(scene, "paint toggle hat 1 toggle hat 2");
    Assert.Equal("x..x............", Row("hat"));
    Output(scene, "paint toggle hat 1 toggle hat 2 toggle hat 3");
    Assert.Equal("xxxx............", Row("hat"));
  }

  [Fact]
  public void TogglesThatAreOnPlayOnTheGridEveryPass() {
    var notes = Notes(scene, "click toggle kick 4", "click toggle snare 2", "wait 4.2");
    // At 120 bpm one beat is 0.5 s, so step 2 (beat 0.5) plays at 0.25 s and step 4 at 0.5 s,
    // repeating every 2 s.
    Assert.Equal(new[] { "0.25 snare", "0.5 kick", "2.25 snare", "2.5 kick", "4.25 snare" }, notes);
  }

  [Fact]
  public void TheMetronomeClicksEachBeatAtPitchThree() {
    var lines = Output(new SequencerScene(true), "wait 1.6").Split('\n').Where(l => l.StartsWith("note "));
    Assert.Equal(new[] { "note 0.5 click pitch 3 volume 1", "note 1 click pitch 3 volume 1", "note 1.5 click pitch 3 volume 1" }, lines);
  }

  [Fact]
  public void AHandleAddsAKeyBendsTheNotesWhenDraggedAndRemovesItOnASecondClick() {
    Output(scene, "click toggle kick 2", "click toggle kick 4", "click toggle kick 8", "click handle 4");
    Assert.True(Handles()[3].isActive);
    // Handles rest at id × 1.125, so handle 4 sits at 4.5 and the 16-step grid is 18 wide.
    Assert.Equal(4.5f, HandleX(4), 3);
    Output(scene, "drag handle 4 5.5 4.5");
    Assert.Equal(5.5f, HandleX(4), 3);
    // Against straight times 2.25, 2.5 and 3.0 in the pass starting at 2 s, the dragged key delays
    // every kick.
    Assert.Equal(new[] { "2.3056 kick", "2.6111 kick", "3.0741 kick" }, Notes(scene, "wait 2"));
    Output(scene, "click handle 4");
    Assert.False(Handles()[3].isActive);
    Assert.Equal(4.5f, HandleX(4), 3);
  }

  [Fact]
  public void ADraggedHandleStopsAtAnActiveNeighbour() {
    Output(scene, "click handle 5", "click handle 4", "drag handle 4 8 4.5");
    // 5.625 is handle 5's rest position (5 × 1.125).
    Assert.Equal(5.625f, HandleX(4), 3);
  }

  [Fact]
  public void ATypedOrDraggedTempoRetimesTheNotes() {
    var notes = Notes(scene, "click toggle kick 0", "click toggle kick 4", "type tempo 60", "wait 6");
    // At 60 bpm beats 0 and 1 of a four-beat bar are 1 s apart, then 3 s to the next bar.
    Assert.Equal(new[] { 3.0, 1.0 }, Gaps(notes, "kick"));
    Output(scene, "drag tempo 2 -1");
    Assert.Equal("70", scene.editor.tempoDisplay.text);
    notes = Notes(scene, "drag tempo 1 -0.9", "wait 3");
    Assert.Equal("140", scene.editor.tempoDisplay.text);
    // At 140 bpm one beat is 60/140 ≈ 0.429 s.
    Assert.Equal(0.429, Gaps(notes, "kick")[^1]);
  }

  [Fact]
  public void FieldsRevertBadTextAndRaiseValuesBelowOne() {
    Output(scene, "type tempo abc", "type beats x", "type subdiv ?");
    Assert.Equal(new[] { "120", "4", "4" }, Fields());
    // Text that does not parse reverts to the last value; numbers below 1 become 1, leaving one
    // toggle per track.
    Output(scene, "type tempo 0", "type beats -3", "type subdiv 0");
    Assert.Equal(new[] { "1", "1", "1" }, Fields());
    Assert.Equal(1.0, scene.music.m_tempo);
    Assert.Single(scene.tracks[0].toggles);
  }

  [Fact]
  public void ABeatCountRebuildsTheGridKeepingAndRepeatingNotes() {
    Output(scene, "click toggle kick 0", "click toggle kick 6", "click toggle snare 12", "type beats 8");
    // The old 16 steps are copied into the new 32, so kick 0 and 6 also appear at 16 and 22.
    Assert.Equal("x.....x.........x.....x.........", Row("kick"));
    Assert.Equal("............x...............x...", Row("snare"));
    Assert.Equal(31, Handles().Length);
    // At 120 bpm, 6 quarter-beat steps last 0.75 s and the 10 steps to the next bar last 1.25 s.
    Assert.Equal(new[] { 1.25, 0.75, 1.25, 0.75 }, Gaps(Notes(scene, "wait 5"), "kick").Take(4));
    Output(scene, "type beats 2");
    Assert.Equal("x.....x.", Row("kick"));
    Assert.Equal("........", Row("snare"));
    Assert.Equal(2, scene.tracks[0].pattern.notes.Count);
  }

  [Fact]
  public void ASubdivisionRebuildsTheGrid() {
    Output(scene, "click toggle kick 0", "click toggle kick 4", "click toggle kick 6", "type subdiv 3");
    // Steps 0, 4 and 6 were beats 0, 1 and 1.5; with thirds only beats 0 and 1 land on a step, so
    // the note at 1.5 is gone from the grid and from playback.
    Assert.Equal("x..x........", Row("kick"));
    Assert.Equal(new[] { 1.5, 0.5, 1.5, 0.5 }, Gaps(Notes(scene, "wait 4.5"), "kick"));
  }

  [Fact]
  public void ClearTurnsEverythingOffStraightensTheCurveAndSilences() {
    Output(scene, "click toggle kick 4", "click toggle hat 7", "click handle 4", "drag handle 4 5.5 4.5", "click clear");
    Assert.All(new[] { "kick", "snare", "hat" }, t => Assert.Equal("................", Row(t)));
    Assert.All(Handles(), h => Assert.False(h.isActive));
    Assert.Equal(4.5f, HandleX(4), 3);
    Assert.Equal(2, scene.music.grooveCurve.keys.Length);
    Assert.Empty(Notes(scene, "wait 2.5"));
  }

  [Fact]
  public void StoringKeepsTheGrooveAndMovesTheInterpolatorToTheSlotsPose() {
    Output(scene, "click handle 4", "drag handle 4 6 4.5", "click store 0");
    var point = scene.editor.grooves[0].groovePoints[3];
    Assert.True(point.active);
    // The dragged handle at 6 across a grid 18 wide gives 6/18 = 1/3.
    Assert.Equal(1f / 3f, point.value, 4);
    Assert.Equal(new Vector3(-Mathf.Sqrt(2), 0f, 0f), scene.interpolator.transform.localPosition);
    Output(scene, "click store 3");
    Assert.Equal(new Vector3(0f, Mathf.Sqrt(2), 0f), scene.interpolator.transform.localPosition);
  }

  [Fact]
  public void DraggingTheInterpolatorToASlotsPoseGivesThatGroove() {
    Output(scene, "click toggle kick 4", "click handle 4", "drag handle 4 6 4.5", "click store 0", "click handle 4", "click store 1");
    Assert.Equal(4.5f, HandleX(4), 3);
    // (14, -1) is the interpolator's centre in drag coordinates, so subtracting √2 reaches slot
    // 0's pose; the kick then lands 1/3 × 2 s into the pass at 4 s.
    var notes = Notes(scene, $"drag interpolator {14 - Mathf.Sqrt(2)} -1", "wait 2");
    Assert.Equal(6f, HandleX(4), 3);
    Assert.True(Handles()[3].isActive);
    Assert.Equal("4.6667 kick", notes.Last());
  }

  [Fact]
  public void TheBlendAtTheCentreAveragesAllFourSlots() {
    Output(scene, "click handle 4", "drag handle 4 6 4.5", "click store 0", "click handle 4", "click store 1",
      "click handle 4", "drag handle 4 5.4 4.5", "click store 3", "drag interpolator 14 -1");
    // Slots 0, 1, 2 and 3 hold 6, 4.5, 4.5 and 5.4, whose mean is 5.1.
    Assert.Equal(5.1f, HandleX(4), 3);
  }

  [Fact]
  public void BeatToTimeGoesThroughTheCurveInEachGrid() {
    // Each tangent equals its segment's slope (1/3 over 0.25 is 4/3, and 2/3 over 0.75 is 8/9), so
    // the curve is straight between keys.
    scene.music.grooveCurve = new AnimationCurve { keys = new[] { new Keyframe(0f, 0f, 0f, 4f / 3f), new Keyframe(0.25f, 1f / 3f, 4f / 3f, 8f / 9f), new Keyframe(1f, 1f, 8f / 9f, 0f) } };
    Assert.Equal(2.0 / 3.0, scene.music.BeatToTime(1), 4);
    // Beat 2 is at 0.5 of the bar: 1/3 + 8/9 × 0.25 = 5/9, times 2 s gives 10/9.
    Assert.Equal(10.0 / 9.0, scene.music.BeatToTime(2), 4);
    Assert.Equal(2.0 + 2.0 / 3.0, scene.music.BeatToTime(5), 4);
  }

  [Fact]
  public void NewNotesAreQueuedByTimeAfterEqualOnes() {
    scene.music.m_scheduledNotes.Clear();
    foreach (var (beat, pitch) in new[] { (2, 1f), (1, 2f), (3, 3f), (1, 4f) })
      scene.music.AddNewNote(new Note(beat, null, pitch, 0, 1f));
    // Beats 2, 1, 3, 1 sort to 1, 1, 2, 3, and the second note on beat 1 (pitch 4) goes after the
    // first one (pitch 2).
    Assert.Equal(new[] { 2f, 4f, 1f, 3f }, scene.music.m_scheduledNotes.Select(n => n.m_pitch));
  }

  [Fact]
  public void APatternWrapsOneDurationLater() {
    var pattern = new Pattern("p", 4, new List<Note> { new Note(0, null, 1f, 0, 1f), new Note(new fract(5, 2), null, 1f, 0, 1f) });
    pattern.InitIterator(1);
    pattern.ConsumeNote();
    Assert.Equal(new fract(5, 2), pattern.GetNextNote().m_startTime);
    // The offset is already 4 before the wrap and rises to 8 once the iterator returns to the note
    // at 0.
    Assert.Equal(new fract(4, 1), pattern.currentBeatOffset);
    pattern.ConsumeNote();
    Assert.Equal(new fract(0, 1), pattern.GetNextNote().m_startTime);
    Assert.Equal(new fract(8, 1), pattern.currentBeatOffset);
  }
}
