using UnityEngine;

public class VehicleInputLocal : VehicleInputBase
{
    void Update()
    {
        controller.throttle = controller.GUI_throttle ? 1f : 0f;
        controller.CheckForFinishLine();
        controller.Check_If_Car_Is_Flipped();
        controller.Check_If_Car_Is_Stuck();
    }
}
