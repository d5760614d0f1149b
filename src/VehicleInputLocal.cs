/*
 * Each frame sets throttle to 1 or 0 from GUI_throttle, runs the finish, flip and stuck checks,
 * and after Launch calls SetPlayerHasntFinishedTimer.
 */
using UnityEngine;

public class VehicleInputLocal : VehicleInputBase
{
    bool launched;

    public override void Launch(int animID)
    {
        base.Launch(animID);
        launched = true;
    }

    void Update()
    {
        controller.throttle = controller.GUI_throttle ? 1f : 0f;
        controller.CheckForFinishLine();
        controller.Check_If_Car_Is_Flipped();
        controller.Check_If_Car_Is_Stuck();
        if (launched)
            Manager.Instance.SetPlayerHasntFinishedTimer();
    }
}
