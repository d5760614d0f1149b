/*
 * A component class with no members.
 */
using UnityEngine;

public class EngineInit : MonoBehaviour
{
}
