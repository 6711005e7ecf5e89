/*
 * Keeps the first instance alive across scene loads; any later copy destroys its own GameObject.
 */
using UnityEngine;

public class SingleAllRunTime : MonoBehaviour {
	private static SingleAllRunTime inst;

	private void Awake() {
		if (inst) {
			Destroy(gameObject);
			return;
		}
		inst = this;
		DontDestroyOnLoad(this.gameObject);
	}
}
