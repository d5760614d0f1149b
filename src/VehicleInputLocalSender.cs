/*
 * Writes position, rotation, velocity and throttle to the Photon stream when sending, in the order
 * VehicleInputRemoteReceiver reads them.
 */
using UnityEngine;

public class VehicleInputLocalSender : VehicleInputLocal
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            stream.SendNext(rigidbody.velocity);
            stream.SendNext(controller.throttle);
        }
    }
}
