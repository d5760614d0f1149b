/*
 * Makes this object a child of target in Start, so it moves with target from then on.
 */
using UnityEngine;

public class DriverCamNullInit : MonoBehaviour
{
    public Transform target;

	void Start () {
        this.transform.parent = target;
	}
}
