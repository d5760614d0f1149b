/*
 * Destroys the parent of this component's object, so the object must have a parent.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
    public void Destruct()
    {
        Destroy(this.gameObject.transform.parent.gameObject);
    }
}
