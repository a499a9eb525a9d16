using UnityEngine;

// A touch target registered with InputManager; higher priority handlers are offered fingers first.
public interface IInputHandler
{
	bool acceptFingerDown(int id, Vector3 localPos);
	bool acceptFingerEntered(int id, Vector3 localPos);
	void fingerStayed(int id, Vector3 localPos);
	bool releaseFingerLeft(int id);
	void fingerUp(int id, bool wasCancel);
	void fingerStolen(int id);
	GameObject getGameObject();
	int getPriority();
	bool getEnabled();
}
