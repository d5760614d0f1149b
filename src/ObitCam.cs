/*
 * Can be attached to an object but does nothing, since Start and Update are both empty.
 */
using UnityEngine;

public class ObitCam : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
		
	}
}
