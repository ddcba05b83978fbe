/*
 * Spins the object about its own up axis every physics step.
 */
using UnityEngine;

public class RotatingPlatform : MonoBehaviour
{
    public float speed = 5f;

    void FixedUpdate()
    {
        // Inside FixedUpdate deltaTime is the fixed step, so speed 5 gives 50 degrees per second.
        transform.Rotate(Vector3.up, speed * Time.deltaTime * 10f);
    }
}
