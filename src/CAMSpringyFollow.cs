/*
 * Each physics step, moves a camera toward a position marker and turns it to face a look-at
 * marker, both eased by damping. When the look target is missing, both markers are looked up by
 * name and that step does nothing else.
 */
using UnityEngine;

public class CAMSpringyFollow : MonoBehaviour
{
    public Transform target;               //third person
    public Transform camPosTarget;
    public float damping = 6.0f;

    void FixedUpdate()
    {
        if (target == null)
        {
            init();
            return;
        }

        // Each step covers a fraction of the remaining gap: with damping 6 and a 0.02 s step, it
        // moves 12% of the way.
        transform.position = Vector3.Lerp(transform.position, camPosTarget.position, Time.deltaTime * damping);

        Quaternion rotation = Quaternion.LookRotation(target.position - transform.position);
        transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * damping);
    }

    void init()
    {
        GameObject targetGO = GameObject.Find("cam LookAt");
        if (targetGO != null)
            target = targetGO.transform;

        GameObject targetPos = GameObject.Find("CAM springy pos");
        if (targetPos != null)
            camPosTarget = targetPos.transform;
    }
}
