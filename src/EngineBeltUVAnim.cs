/*
 * Scrolls the main texture sideways at 1.5 units per second, with a fixed 0.9 vertical offset.
 */
using UnityEngine;

public class EngineBeltUVAnim : MonoBehaviour
{
	void Update ()
    {
        float value = Time.time * 1.5f;

        renderer.material.mainTextureOffset = new Vector2(value, 0.9f);
	}
}
