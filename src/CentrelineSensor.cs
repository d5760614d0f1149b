/*
 * A trigger that tells its vehicle input target when a collider on layer 10 enters it. Hits are
 * ignored when no target is set. The lane field defaults to Right.
 */
using UnityEngine;

public class CentrelineSensor : MonoBehaviour {

    public VehicleInputBase messageTarget;
    public Lane lane = Lane.Right;

    void OnTriggerEnter(Collider other) {

        if (other.gameObject.layer == 10) {
            if (messageTarget != null) {
                messageTarget.OnCentrelineCrossed();
            }
        }
    }

    public enum Lane {
        Left,
        Right,
        Unused,
    }
}
