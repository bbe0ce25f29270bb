// Stand-in for the Unity engine: the video player, as data (nothing is decoded).
namespace UnityEngine.Video {

public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }

public class VideoPlayer : Behaviour {
	AudioSource audioTarget;
	public string url { get; set; }
	public Camera targetCamera { get; set; }
	public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
	public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
	public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
	public bool isPlaying { get; private set; }
	public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => audioTarget = source;
	/// <summary>
	/// Play and Stop only flip the flag: unlike Unity, nothing is prepared, decoded or shown.
	/// </summary>
	public void Play() => isPlaying = true;
	public void Stop() => isPlaying = false;
}
}
