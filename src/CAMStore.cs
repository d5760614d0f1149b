/*
 * Holds an inspector-assigned array of camera transforms, cams.
 */
using UnityEngine;

public class CAMStore : MonoBehaviour
{
    public Transform[] cams;

    void init()
    {
    }

    public void gotoCam(int camID)
    {
    }
}
