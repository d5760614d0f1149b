/*
 * Keeps a chase camera behind the car during a run. Each physics step it eases toward a follow
 * point and turns to face one of two aim points on the strip. While the throttle is held in racing
 * mode, a lag value grows over time. Lag pushes the camera forward along z, raises its easing rate
 * and, if enabled, widens the field of view. Lag shrinks otherwise and is zeroed when the car has
 * crashed, is out of racing mode or is below speed 1. If a needed reference is missing, init looks
 * it up again and that step does nothing else.
 */
using UnityEngine;

public class CAMSmoothFollow : MonoBehaviour
{
    //init
    public GameObject Game_Brain;
    Manager GameBrain;
    VehicleEnginePlayer vehicleController;

    public Transform lookAtNull;   //at drag strip staging lights
    public Transform lookForwardNull; //at end
    public Transform lookAtResetNull; //at 150ft beam

    Vector3 lookAt;
    public bool lookForward;

    public Transform target;

    public float lookingForwardTimeout;

    public int baseDamping;
    public int dynamicDampening;
    public float lagMultiplier;
    public bool dynamicFOV;
    public int maxDynamicFOV;

    public float lag;
    float baseFOV;
    float applyDampening;

    void Awake()
    {
        // Taken once, so the field of view can always settle back to this resting value when lag
        // is zero.
        baseFOV = camera.fieldOfView;
    }

    void OnEnable()
    {
        init();
    }

    void FixedUpdate()
    {
        if (target == null)
        {
            init();
            return;
        }

        if (lookAtResetNull == null)
        {
            Debug.Log("CAM lookAtResetNull is null");
            init();
            return;
        }


        float speed = vehicleController.currentSpeed;
        float throttle = vehicleController.throttle;
        bool inputActive = vehicleController.input;

        bool racingMode = GameBrain.legacyMode.racing;
        bool crashed = GameBrain.crashed;

        // si Input active = true, augment lag,
        // sinon, reduire lag
        if (inputActive && throttle > 0)
        {
            lag += Time.deltaTime * lagMultiplier;
        }
        else
        {
            lag -= Time.deltaTime * lagMultiplier;
        }

        // Lag never goes below zero.
        if (lag < 0 || !racingMode || crashed || speed < 1)
        {
            lag = 0;
        }

        // With lag 0.4 and dynamicDampening 10, this is 5 + 4 = 9; baseDamping then acts as a
        // floor.
        applyDampening = 5f + (lag * dynamicDampening);

        if (applyDampening < baseDamping)
            applyDampening = baseDamping;



        transform.position = Vector3.Lerp(transform.position, target.position, Time.deltaTime * applyDampening);
        // Lag is added straight to z on every step after the easing, so a large lag puts the
        // camera ahead of the follow point.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + lag);

        // Once the camera is behind the reset point's z, forward looking turns off.
        if (transform.position.z < lookAtResetNull.position.z)
            lookForward = false;

        if (lookForward)
            lookAt = lookForwardNull.position;
        else
            lookAt = lookAtNull.position;

        Quaternion rotation = Quaternion.LookRotation(lookAt - transform.position);
        transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * applyDampening);

        if (dynamicFOV)
        {
            float newFOV = 0;

            // With baseFOV 60 and lag 1 this gives 75, which is then clamped between baseFOV and
            // maxDynamicFOV.
            if (lag > 0)
                newFOV = baseFOV + 15f * lag;

            if (newFOV < baseFOV)
                newFOV = baseFOV;

            if (newFOV > maxDynamicFOV)
                newFOV = maxDynamicFOV;

            // Eases toward the new value at a rate of 3 per second instead of jumping to it.
            camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, newFOV, Time.deltaTime * 3);
        }
    }

    public void LookAtForward()
    {
        lookForward = true;
    }

    public void LookAtVehicle()
    {
        lookForward = false;
    }

    void init()
    {
        GameBrain = Game_Brain.GetComponent<Manager>();
        vehicleController = GameBrain.player.controller;
        // Replaces any inspector value with the manager's follow distance, so the lag growth rate
        // comes from there.
        lagMultiplier = GameBrain.getFollowCamDistance();

        GameObject driverLookAt = GameObject.Find("cam LookAt");
        if (driverLookAt != null)
            lookAtNull = driverLookAt.transform;

        GameObject driverLookForward = GameObject.Find("lookForward null");
        if (driverLookForward != null)
            lookForwardNull = driverLookForward.transform;

        GameObject lookAtReset = GameObject.Find("cam LookAt reset");
        if (lookAtReset != null)
            lookAtResetNull = lookAtReset.transform;

        GameObject pos = GameObject.Find("CAM smotth follow pos");
        if (pos != null)
            target = pos.transform;
    }
}
