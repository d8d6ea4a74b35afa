/*
 * One playable event: a clip with pitch, volume and channel, placed at a start time in beats held
 * as a fraction.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public struct Note {

  public fract m_startTime;
  public AudioClip m_sound;
  public float m_pitch;
  public int channel;
  public float m_velocity;

  public Note(fract _startTime, AudioClip _clip, float _pitch, int _channel, float _velocity)
  {
    m_startTime = _startTime;
    m_sound = _clip;
    m_pitch = _pitch;
    m_velocity = _velocity;
    channel = _channel;
  }
}
