/*
 * Places a camera on a named driver position marker in LateUpdate, after other updates have moved
 * things. Without dampening, it copies the marker's position and rotation exactly. With dampening,
 * it snaps the position but eases pitch and yaw toward facing the look-at marker, and roll toward
 * the marker's roll. Each axis eases at its own rate.
 */
using UnityEngine;

public class CAMdriver : MonoBehaviour
{
    public Transform lookAt;
    public Transform target;               //third person
    public bool dampening;
    Transform t;
    public float rot_X_damping = 6.0f;
    public float rot_Y_damping = 6.0f;
    public float rot_Z_damping = 6.0f;

    void LateUpdate()
    {
        if (target == null)
        {
            init(); return;
        }

        if (!dampening)
        {
            transform.position = target.position;
            transform.rotation = target.rotation;
        }
        else
        {
            t.position = target.position;

            // calculate rotation
            Quaternion rotation = Quaternion.LookRotation(lookAt.position - t.position);
            // LerpAngle takes the short way round, so easing from 350 to 10 degrees passes through
            // 0, not 180.
            t.rotation = Quaternion.Euler(new Vector3(
                Mathf.LerpAngle(t.rotation.eulerAngles.x, rotation.eulerAngles.x, Time.deltaTime * rot_X_damping),
                Mathf.LerpAngle(t.rotation.eulerAngles.y, rotation.eulerAngles.y, Time.deltaTime * rot_Y_damping),
                Mathf.LerpAngle(t.rotation.eulerAngles.z, target.rotation.eulerAngles.z, Time.deltaTime * rot_Z_damping)));
        }         
	}

    void init()
    {
        GameObject LATarget = GameObject.Find("CAM driver lookAt");
        if (LATarget != null)
            lookAt = LATarget.transform;

        GameObject driverPos = GameObject.Find("CAM driver pos 2");
        if (driverPos != null)
            target = driverPos.transform;

        // Cached here, so the dampening path depends on init having run.
        t = transform;
    }
}
