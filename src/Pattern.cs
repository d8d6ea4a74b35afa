/*
 * A looping list of notes with a read position. Each time the position wraps past the last note,
 * the beat offset grows by duration, so the same notes replay one loop later.
 */
using System.Collections.Generic;

[System.Serializable]
public class Pattern {

  public string name;
  public List<Note> notes;
  public fract duration;
  public int iterator;
  public fract currentBeatOffset = 0;

  public Pattern(string _name, fract _duration, List<Note> _notes) {
    name = _name;
    duration = _duration;
    notes = _notes;
  }

  public void InitIterator(int _currentGrid) {
    currentBeatOffset = duration * _currentGrid;
    currentBeatOffset.simplify();
    iterator = 0;
  }

  public Note GetNextNote() {
    // Indexing an empty list throws, which is why MusicManager skips patterns with no notes.
    return notes[iterator];
  }

  public void ConsumeNote() {
    iterator++;

    if (iterator >= notes.Count) {
      iterator %= notes.Count;
      currentBeatOffset += duration;
      currentBeatOffset.simplify();
    }
  }
}
