/*
 * Flies an intro camera from a start transform onto one of the driving cameras. Begin switches off
 * every driving camera, copies the target camera's field of view, puts this camera at the start
 * pose and activates it. Update then eases toward the target at a rate that stays zero until
 * OnBurnout sets it to 2.5. When the camera is close enough, the driving cameras are switched back
 * on and this object deactivates. Reset restores the start pose for a later race.
 */
using UnityEngine;

public class CAM_multiplayerIntro : MonoBehaviour
{
    public Transform startPos;
    public Transform target;

    float speed;

    public void Init(Transform newStartPos)
    {
        startPos = newStartPos;
    }

    public void Reset() {
        if (startPos != null)
        {
            this.transform.position = startPos.position;
            this.transform.rotation = startPos.rotation;
        }
        else
        {
            Debug.Log("cannot reset intro-cam because StartPos=null");
        }
    }

    public void Begin(Transform newTarget) {

        foreach (GameObject cam in Manager.Instance.cams.drivingCams)
        {
            cam.GetComponent<Camera>().enabled = false;
        }

        // A zero rate holds the camera at the start pose until OnBurnout.
        speed = 0;
        target = newTarget;
        // The target must carry a Camera component.
        camera.fieldOfView = target.camera.fieldOfView;

        if (startPos != null)
        {
            this.transform.position = startPos.position;
            this.transform.rotation = startPos.rotation;
        }

        gameObject.SetActive(true);
	}

	public void OnBurnout() {
        speed = 2.5f;
	}

    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(transform.position, 1);
        
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(target.position, 1);
    }

	void Update()
    {
        if (startPos == null)
        {
            Debug.Log("intro cam canceled because startPos is null");
            return;
        }


        this.transform.position = Vector3.Lerp(this.transform.position, target.position, Time.deltaTime * speed);
        this.transform.rotation = Quaternion.Lerp(this.transform.rotation, target.rotation, Time.deltaTime * speed);
        camera.fieldOfView = target.camera.fieldOfView;

        Debug.DrawLine(this.transform.position, target.position, Color.blue);

        // A squared distance below 0.1 means within about 0.32 units of the target.
        float diff = (this.transform.position - target.position).sqrMagnitude;

        if (diff < 0.1f)
        {
            //switch on pos-cam
            foreach (GameObject cam in Manager.Instance.cams.drivingCams)
            {
                // Update only runs while this component is enabled, so this switches the driving
                // cameras on.
                cam.GetComponent<Camera>().enabled = this.enabled;
            }

            gameObject.SetActive(false);
        }
    }
}
