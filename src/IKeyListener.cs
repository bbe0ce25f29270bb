using UnityEngine.EventSystems;

// KeyInput sends flicks up the parent chain to the first object holding one of these.
public interface IKeyListener : IEventSystemHandler
{
	void OnFlick(KeyInput.Direction dir, int count);
}
