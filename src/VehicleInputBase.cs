/*
 * Forwards race commands to the VehicleEnginePlayer on the same GameObject, found once in Awake,
 * so subclasses can replace any command by overriding it. The parachute runs as a coroutine owned
 * by that controller, and a centreline crossing tells the UI and marks the player unable to
 * finish.
 */
using UnityEngine;

public class VehicleInputBase : MonoBehaviour
{
    protected VehicleEnginePlayer controller;

    /// <summary>
    /// A subclass that overrides Awake must call base.Awake, or controller stays null and every
    /// command throws.
    /// </summary>
    protected virtual void Awake()
    {
        controller = GetComponent<VehicleEnginePlayer>();
    }

    public virtual void FalseStart()
    {
        controller.PlayRedlightAnim();
    }

    public virtual void Launch(int animID)
    {
        controller.launch(animID);
    }

    public virtual void DeployParachute()
    {
        controller.StartCoroutine(controller.deployParachute());
    }

    public virtual void StartBurnout(float force)
    {
        controller.PlayBurnoutAnim(force);
    }

    public virtual void StopBurnout(float enginePower, float frictionMultiplier, float kickStrengthPercentReduction)
    {
        controller.StopBurnout(enginePower, frictionMultiplier, kickStrengthPercentReduction);
    }

    public virtual void OnCentrelineCrossed()
    {
        UIController.Instance.crossCentreline();
        Manager.Instance.OnPlayerUnableToFinish();
    }
}
