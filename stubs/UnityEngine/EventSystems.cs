// Stand-in for the Unity engine: the part of UnityEngine.EventSystems the game calls.
using System;

namespace UnityEngine.EventSystems {

public interface IEventSystemHandler { }
public class BaseEventData { }

public static class ExecuteEvents {
	public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
	// Calls the handlers of the first object up the parent chain that has any; returns that object.
	public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler {
		for (var t = root ? root.tr : null; t != null; t = t.p) {
			var hs = t.go.comps.FindAll(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled));
			if (hs.Count == 0) continue;
			foreach (var h in hs) try { callbackFunction((T)(object)h, eventData); } catch (Exception e) { Debug.LogError(e); }
			return t.go;
		}
		return null;
	}
}
}
