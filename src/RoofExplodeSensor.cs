/*
 * Trigger that treats any collider on layer 10 entering it as a roof crash: it logs the crash and
 * tells the manager that the player is unable to finish.
 */
using UnityEngine;

public class RoofExplodeSensor : MonoBehaviour
{
    Manager m;
    UIController ui;
    void Awake()
    {
        m = GameObject.Find("_manager").GetComponent <Manager>();
        ui = GameObject.Find("_interface").GetComponent <UIController>();
    }
    public void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == 10)
        {
            Debug.Log("roof crash");
            Manager.Instance.OnPlayerUnableToFinish();
        }
    }
}
