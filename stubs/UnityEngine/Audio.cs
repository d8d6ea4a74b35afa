// Stand-in for the Unity engine: audio clips, the audio clock and sources. There is no sound card:
// the device reports each scheduled note on standard output.
using System;

namespace UnityEngine {
  public class AudioClip : Object { }

  public static class AudioSettings {
    /// <summary>The audio clock in seconds; it advances with the frames.</summary>
    public static double dspTime { get; internal set; }
  }

  public class AudioSource : Behaviour {
    public AudioClip clip;
    public float pitch = 1f;
    public float volume = 1f;
    public bool playOnAwake = true;
    public Audio.AudioMixerGroup outputAudioMixerGroup;
    double scheduledEnd = double.PositiveInfinity;

    /// <summary>Prints the note: its time on the audio clock, clip, pitch and volume.</summary>
    public void PlayScheduled(double time) {
      scheduledEnd = double.PositiveInfinity;
      Console.WriteLine(FormattableString.Invariant($"note {time:0.####} {clip?.name} pitch {pitch} volume {volume}"));
    }

    public void SetScheduledEndTime(double time) => scheduledEnd = time;
  }
}

namespace UnityEngine.Audio {
  public class AudioMixerGroup : Object { }
}
