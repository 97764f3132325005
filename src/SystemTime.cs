using UnityEngine;

/// <summary>
/// The time system Systems.Time reaches; it only registers itself.
/// </summary>
public class SystemTime : Singleton<SystemTime> {
	private void Awake() {
		SetSingleton();
		DontDestroyOnLoad(this);
	}
}
