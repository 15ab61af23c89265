/*
 * Lowers the alpha of the renderer's material from 0.75 toward 0, then destroys the object. An
 * object with no Renderer is destroyed in Start.
 */
using UnityEngine;

public class LightFadeOut : MonoBehaviour
{
    private float elapsedTime;
    private Renderer rend;

    void Start()
    {
        elapsedTime = 0.0f;
        rend = GetComponent<Renderer>();

        if (rend == null)
            Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        elapsedTime += Time.deltaTime;

        if (elapsedTime < 2.0f)
        {
            Color newColor = rend.material.color;
            // Alpha falls linearly with elapsedTime: 0.75 at 0, 0.375 at 1, and 0 at 2.
            newColor.a = 0.75f - (elapsedTime / 2.0f * 0.75f);
            rend.material.color = newColor;

            elapsedTime += Time.deltaTime;
        }
        else
            Destroy(gameObject);
    }
}
