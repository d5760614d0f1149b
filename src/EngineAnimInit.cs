/*
 * In Awake, sets the x Euler angle to 270 and keeps the current y and z.
 */
using UnityEngine;

public class EngineAnimInit : MonoBehaviour
{
	void Awake ()
    {
        this.transform.eulerAngles = new Vector3(270, this.transform.eulerAngles.y, this.transform.eulerAngles.z);
	}
}
