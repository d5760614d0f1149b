using UnityEngine;

public class EngineInit : MonoBehaviour
{
    public EngineInit() { }

}
