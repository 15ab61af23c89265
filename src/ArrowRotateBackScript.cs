using UnityEngine;

/// <summary>
/// Spins the object around its local Z axis at 60 degrees per second, independent of frame rate.
/// </summary>
public class ArrowRotateBackScript : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        gameObject.transform.Rotate(0.0f, 0.0f, 60 * Time.deltaTime);
    }
}
