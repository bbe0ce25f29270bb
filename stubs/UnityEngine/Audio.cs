// Stand-in for the Unity engine: audio clips and sources, as data (no sound is played).
namespace UnityEngine {

public class AudioClip : Object {
	public float length { get; internal set; }
}

public class AudioSource : Behaviour {
	float started;
	bool playing;
	public AudioClip clip { get; set; }
	public float volume { get; set; } = 1;
	public bool loop { get; set; }
	public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
	// Playing from Play until the clip's length has passed in game time, unless it loops.
	public bool isPlaying => playing && clip != null && isActiveAndEnabled && (loop || Time.time - started < clip.length);
	public void Play() { playing = true; started = Time.time; }
	public void Stop() => playing = false;
	public void Pause() => playing = false;
}
}

namespace UnityEngine.Audio {

public class AudioMixerGroup : Object { }
}
