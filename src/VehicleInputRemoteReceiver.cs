/*
 * Applies position, rotation, velocity and throttle read from the Photon stream in the sender's
 * order, and ignores centreline crossings for this car.
 */
using UnityEngine;

public class VehicleInputRemoteReceiver : VehicleInputBase
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (!stream.isWriting)
        {
            transform.position = (Vector3)stream.ReceiveNext();
            transform.rotation = (Quaternion)stream.ReceiveNext();
            rigidbody.velocity = (Vector3)stream.ReceiveNext();
            controller.throttle = (float)stream.ReceiveNext();
        }
    }

    public override void OnCentrelineCrossed()
    {
    }
}
