// Stand-in for the Unity engine: Time. A frame is 1/60 s of game time.
namespace UnityEngine {

public static class Time {
	internal static int frames;
	internal static bool inFixed;
	internal static double T => frames / 60.0;
	public static float deltaTime => inFixed ? fixedDeltaTime : 1f / 60f;
	public static float fixedDeltaTime => 0.02f;
	public static float time => (float)T;
	public static int frameCount => frames;
}
}
