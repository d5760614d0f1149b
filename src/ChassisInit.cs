/*
 * A component class with no members.
 */
using UnityEngine;

public class ChassisInit : MonoBehaviour {
}
