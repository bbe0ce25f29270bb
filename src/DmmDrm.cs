/*
 * Calls the native executeAPI export of the plugin library once at start and logs any exception it
 * throws instead of letting it propagate.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class DmmDrm : MonoBehaviour
{
	void Start (){
		try {
	        executeAPI("YOUR_APP_ID");
		} catch(System.Exception e){
			UnityEngine.Debug.Log("drm error " + e.ToString());
		}
	}

    [DllImport("plugin", EntryPoint = "executeAPI", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    private static extern void executeAPI(string json);
}
