/*
 * Spins the object at 60 degrees per second about both x and z.
 */
using UnityEngine;

public class SimpleRotateScript : MonoBehaviour
{
    void Update()
    {
        gameObject.transform.Rotate(60f * Time.deltaTime, 0.0f, 60f * Time.deltaTime);
    }
}
