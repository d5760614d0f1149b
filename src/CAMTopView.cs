/*
 * Each physics step, eases a top-view camera toward a named position marker and turns it to face a
 * named look-at marker. When a lookup succeeds, it moves in that same step. It holds still while
 * either marker is missing.
 */
using UnityEngine;

public class CAMTopView : MonoBehaviour
{
    public Transform target;
    public Transform camPosTarget;
    public float damping = 6.0f;

    void FixedUpdate()
    {
        if (target == null)
            init();

        if (target == null || camPosTarget == null)
            return;

        transform.position = Vector3.Lerp(transform.position, camPosTarget.position, Time.deltaTime * damping);

        Quaternion rotation = Quaternion.LookRotation(target.position - transform.position);
        transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * damping);
    }

    void init()
    {
        GameObject lookAt = GameObject.Find("CAM topView lookAt");
        GameObject targetPos = GameObject.Find("CAM topView pos");

        if (lookAt != null)
            target = lookAt.transform;

        if (targetPos != null)
            camPosTarget = targetPos.transform;
    }
}
