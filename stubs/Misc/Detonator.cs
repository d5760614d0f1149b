// Stand-in for the Detonator explosion framework: Explode is logged (no effects drawn).
using UnityEngine;

public class Detonator : MonoBehaviour {
	public void Explode() {
		Debug.Log("Detonator: " + name + " explodes at " + transform.position);
	}
}
