/*
 * Schedules audio ahead of time against the DSP clock. Registered patterns loop forever, and each
 * frame any note due within the next m_playMargin seconds moves into a queue sorted by start time,
 * along with optional metronome clicks. The queue is then handed to rotating AudioSources per
 * channel through PlayScheduled. Beats become seconds through a groove curve that warps time
 * inside each grid of grooveGridLength beats. Tempo changes shift the start point so the playhead
 * keeps the same fraction of its grid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class MusicManager : MonoBehaviour {

  public int grooveGridLength = 8;
  public bool globalDebug = false;
  public bool snapshotDebug = false;
  public AnimationCurve grooveCurve;

  public bool useMetronome;

  public double m_playMargin = 0.15;               // in seconds
  public int m_channelCount = 3;
  public int m_sourceCount;                        // in AudioSources per channel
  public List<Note> m_scheduledNotes = new List<Note>();

  public double m_tempo;
  public AudioClip m_metronomeClip;
  public AudioMixerGroup m_outputBus;

  private AudioSource m_metronome;                 // AudioSource used as a model to others
  private AudioSource[][] m_sources;               // [channel][source]
  /// <summary>
  /// Per channel, the index of the source that played most recently.
  /// </summary>
  private int[] m_sourceIndex;                     // Index in AudioSource array.
  private int m_currentBeat;
  private double m_beatDuration;                   // Duration of a beat in seconds

  private Dictionary<string, Pattern> m_patterns = new Dictionary<string, Pattern>();

  private double dspSnapshot;
  public double DSPTime {
    // Seconds since the stored start point. All scheduling works in this relative time and adds
    // m_dspTimeAtStart back only when calling PlayScheduled.
    get { return AudioSettings.dspTime - m_dspTimeAtStart; }
  }

  double m_dspTimeAtStart;

  // Use this for initialization
  void Start() {
    Initialize();
  }

  // Update is called once per frame
  void Update() {
    // Taken once per frame so both update passes compare against the same instant.
    dspSnapshot = DSPTime;

    UpdatePatterns();
    UpdateScheduledNotes();
  }

  void Initialize() {
    m_dspTimeAtStart = AudioSettings.dspTime;
    m_sources = new AudioSource[m_channelCount][];
    m_sourceIndex = new int[m_channelCount];
    m_metronome = gameObject.AddComponent<AudioSource>();
    m_metronome.clip = m_metronomeClip;

    for (int channel = 0; channel < m_sources.Length; channel++) {
      m_sources[channel] = new AudioSource[m_sourceCount];

      for (int source = 0; source < m_sources[channel].Length; source++) {
        m_sources[channel][source] = gameObject.AddComponent<AudioSource>();
        m_sources[channel][source].playOnAwake = false;
        m_sources[channel][source].clip = m_metronome.clip;
        m_sources[channel][source].outputAudioMixerGroup = m_outputBus;
      }
    }

    m_beatDuration = 60f / m_tempo;

    // The first whole beat at or after now, which is where metronome clicks begin.
    m_currentBeat = Mathf.CeilToInt((float)(DSPTime / m_beatDuration));
  }

  public void Restart() {
    double currentGridPosition = GetPlayHeadPosition();

    m_beatDuration = 60f / m_tempo;

    // Shifting the start point keeps the playhead fraction but puts DSPTime inside grid 0. For
    // example, a playhead at 0.25 of the grid gives DSPTime = 0.25 × grid duration, so every
    // pattern re-initialises its offset from grid 0.
    m_dspTimeAtStart = AudioSettings.dspTime - (m_beatDuration * grooveGridLength * currentGridPosition);

    m_currentBeat = Mathf.CeilToInt((float)(DSPTime / m_beatDuration));

    m_scheduledNotes.Clear();

    foreach (Pattern p in m_patterns.Values) {
      p.InitIterator(GetCurrentGrid());
    }
  }

  void UpdatePatterns() {
    foreach (string patternName in m_patterns.Keys) {
      Pattern currentPattern = m_patterns[patternName];

      if (currentPattern.notes.Count == 0)
        continue;

      Note currentNote = currentPattern.GetNextNote();
      // GetNextNote returns a copy of the struct, and += builds a new fract, so the pattern's
      // stored note keeps its pattern-relative start.
      double currentTime = BeatToTime(currentNote.m_startTime + currentPattern.currentBeatOffset);

      while (dspSnapshot > currentTime - m_playMargin) {
        // Notes whose time has already passed are consumed without being queued.
        if (dspSnapshot < currentTime) {
          currentNote.m_startTime += currentPattern.currentBeatOffset;
          AddNewNote(currentNote);
        }

        currentPattern.ConsumeNote();

        currentNote = currentPattern.GetNextNote();
        currentTime = BeatToTime(currentNote.m_startTime + currentPattern.currentBeatOffset);
      }
    }
  }

  void UpdateScheduledNotes() {
    while (dspSnapshot > BeatToTime(m_currentBeat) - m_playMargin) {
      if (useMetronome) {
        // Metronome clicks go to channel 0 at pitch 3 and full volume. m_currentBeat advances even
        // when the metronome is off.
        AddNewNote(new Note(m_currentBeat, m_metronomeClip, 1.0f + 2.0f, 0, 1));
      }

      m_currentBeat += 1;
    }

    if (m_scheduledNotes.Count == 0) {
      return;
    }

    double nextNotePlay = BeatToTime(m_scheduledNotes[0].m_startTime);

    while (dspSnapshot > nextNotePlay - m_playMargin) {
      if (dspSnapshot < nextNotePlay) {
        int channel = m_scheduledNotes[0].channel;
        int currentIndex = m_sourceIndex[channel];
        // Each note uses the next source in the channel's ring, and the previously used source is
        // told to stop at the same instant, so the earlier note ends when the new one starts.
        int sourceIndex = (currentIndex + 1) % m_sourceCount;

        // Play note
        AudioSource source = m_sources[channel][sourceIndex];
        source.pitch = m_scheduledNotes[0].m_pitch;
        source.clip = m_scheduledNotes[0].m_sound;
        source.volume = m_scheduledNotes[0].m_velocity;
        source.PlayScheduled(nextNotePlay + m_dspTimeAtStart);
        m_sources[channel][currentIndex].SetScheduledEndTime(nextNotePlay + m_dspTimeAtStart);
        if (globalDebug)
          BeatToTime(m_scheduledNotes[0].m_startTime, true);

        m_sourceIndex[channel] = sourceIndex;
      }

      // Remove note
      m_scheduledNotes.RemoveAt(0);

      if (m_scheduledNotes.Count == 0)
        break;

      // Prepare data for next iteration
      nextNotePlay = BeatToTime(m_scheduledNotes[0].m_startTime);
    }
  }

  /// <summary>
  /// Takes a time in beat and convert it to the corresponding dspTime.
  /// </summary>
  public double BeatToTime(fract _beat, bool _debug = false) {
    // With grooveGridLength 8 and tempo 120 (0.5 s per beat), beat 12 falls in grid 1 at 0.5 of
    // the grid. If the curve maps 0.5 to 0.5, the result is (1 + 0.5) × 8 × 0.5 = 6 s; any other
    // curve value moves the note within its grid.
    int currentGrid = Convert.ToInt32(Math.Floor((double)_beat / grooveGridLength));

    double timeInGrid = ((double)_beat - (currentGrid * grooveGridLength)) / grooveGridLength;

    // Evaluate groove curve for the current value.
    float curveOffset = grooveCurve.Evaluate(Mathf.Repeat(Convert.ToSingle(timeInGrid), 1f));

    // snapshotDebug logs once and then clears itself.
    if (_debug || snapshotDebug) {
      Debug.Log(string.Format("currentGrid : {0}", currentGrid));
      Debug.Log(string.Format("timeInGrid : {0}", timeInGrid));
      snapshotDebug = false;
    }

    return (currentGrid + curveOffset) * grooveGridLength * m_beatDuration;
  }

  public double GetPlayHeadPosition() {
    // The floor of elapsed grids times the grid duration gives the start of the current grid. The
    // remainder divided by one grid's duration lies in [0, 1).
    double currentGridTime = Convert.ToInt32(Math.Floor(DSPTime / (m_beatDuration * grooveGridLength))) * grooveGridLength * m_beatDuration;

    return (DSPTime - currentGridTime) / (grooveGridLength * m_beatDuration);
  }

  /// <summary>
  /// Adds and sorts a new note to the scheduled notes queue.
  /// </summary>
  public void AddNewNote(Note _note) {
    if (m_scheduledNotes.Count == 0) {
      m_scheduledNotes.Add(_note);
      return;
    }

    // A note that is not earlier than the last one is appended. Otherwise it is inserted before
    // the first strictly later note, so notes with equal start times keep their arrival order.
    if ((double)m_scheduledNotes[m_scheduledNotes.Count - 1].m_startTime <= (double)_note.m_startTime) {
      m_scheduledNotes.Add(_note);
      return;
    }

    for (int i = 0; i < m_scheduledNotes.Count; i++) {
      if ((double)_note.m_startTime < (double)m_scheduledNotes[i].m_startTime) {
        m_scheduledNotes.Insert(i, _note);
        return;
      }
    }
  }

  public void RegisterPattern(Pattern _pattern) {
    // Dictionary.Add throws if a pattern with the same name is already registered.
    m_patterns.Add(_pattern.name, _pattern);
    _pattern.InitIterator(GetCurrentGrid());
  }

  public void UnregisterPattern(string _name) {
    m_patterns.Remove(_name);
  }

  public void RefreshPattern(Pattern _pattern) {
    _pattern.InitIterator(GetCurrentGrid());
  }

  int GetCurrentGrid() {
    double grooveLengthInSeconds = m_beatDuration * grooveGridLength;
    return Convert.ToInt32(Math.Floor(DSPTime / grooveLengthInSeconds));
  }

  public void ChangeTempo(float _newTempo) {
    // An unchanged tempo returns early and keeps the queue. Otherwise this is the same
    // re-anchoring as Restart, using the new beat duration.
    if (_newTempo == m_tempo) return;

    double currentGridPosition = GetPlayHeadPosition();

    m_tempo = _newTempo;
    m_beatDuration = 60f / m_tempo;

    m_dspTimeAtStart = AudioSettings.dspTime - (m_beatDuration * grooveGridLength * currentGridPosition);

    m_currentBeat = Mathf.CeilToInt((float)(DSPTime / m_beatDuration));

    m_scheduledNotes.Clear();

    foreach (Pattern p in m_patterns.Values) {
      p.InitIterator(GetCurrentGrid());
    }
  }
}
