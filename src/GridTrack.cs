/*
 * Keeps a track's note pattern, registered with the music manager, in step with its row of grid
 * toggles. On start it creates an empty pattern if none is named, stamps the track's clip, channel
 * and velocity on each note, registers the pattern and reconciles the toggles. A toggle change
 * rebuilds the note list from the toggled steps. AdaptPatterns drops notes that match no step and
 * repeats the pattern into steps past its old length.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridTrack : MonoBehaviour
{
    [Header("Settings")]
    public AudioClip clip;
    public int channel;
    public float velocity = 1f;

    [Header("Runtime")]
    public MusicManager musicManager;
    public GridToggle[] toggles;
    public GridEditor gridEditor;
    public Pattern pattern;

    void Start()
    {
        // register pattern to musicManager
        if (pattern.name == "")
        {
            pattern = new Pattern(name, (fract)musicManager.grooveGridLength, new List<Note>());
        }

        for (int i = 0; i < pattern.notes.Count; i++)
        {
            var note = pattern.notes[i];
            note.m_velocity = velocity;
            note.m_sound = clip;
            note.channel = channel;
            pattern.notes[i] = note;
        }

        musicManager.RegisterPattern(pattern);

        MatchTogglesToPattern();
    }

    public void OnToggleChanged(GridToggle _toggle)
    {
        pattern.notes.Clear();
        foreach (var t in toggles)
        {
            if (t.isToggled)
            {
                // The list is rebuilt whole from every toggled step before the manager is
                // refreshed.
                pattern.notes.Add(new Note(t.beatValue, clip, 1f, channel, velocity));
            }
        }
        musicManager.RefreshPattern(pattern);
    }

    void MatchTogglesToPattern()
    {
        AdaptPatterns();
    }

    public void ClearPatterns()
    {
        pattern.notes.Clear();
        MatchTogglesToPattern();
    }

    public void AdaptPatterns()
    {
        // correct patterns
        for (int i = 0; i < pattern.notes.Count; i++)
        {
            var currentNote = pattern.notes[i];

            bool isMatched = false;
            foreach (var t in toggles)
            {
                if (currentNote.m_startTime == t.beatValue)
                {
                    isMatched = true;
                    if (!t.isToggled)
                    {
                        t.isToggled = true;
                        t.UpdateVisual();
                    }
                    break;
                }
            }

            if (!isMatched)
            {
                pattern.notes.RemoveAt(i);
                // Steps back after the removal so the next note is not skipped.
                i--;
            }
        }

        // correct toggles
        foreach (var t in toggles)
        {
            if ((double)t.beatValue < (double)pattern.duration)
            {
                continue;
            }

            foreach (var p in new List<Note>(pattern.notes))
            {
                // A step at or past the old length is lit when (step − note) / duration is whole:
                // with duration 4, a note at 1 lights the step at 5.
                var playingTick = (t.beatValue + p.m_startTime * (fract)(-1)) / pattern.duration;
                if (playingTick.simplified.den == 1)
                {
                    if (!t.isToggled)
                    {
                        t.Toggle();
                    }
                }
            }
        }

        // make sure that our pattern has the same length
        pattern.duration = (fract)musicManager.grooveGridLength;
    }
}
