// Stand-in for the Unity engine: Application. The paths are set by the player stand-in or the tests.
using System.IO;

namespace UnityEngine {

public static class Application {
	public static string persistentDataPath { get; set; } = Directory.GetCurrentDirectory();
	public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
	public static string streamingAssetsPath => dataPath + "/StreamingAssets";
	public static void Quit() => Simulation.Quit = true;
	public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
}
}
