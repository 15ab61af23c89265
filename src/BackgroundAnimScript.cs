/*
 * Drifts the object slowly back and forth along x around its starting position.
 */
using UnityEngine;

public class BackgroundAnimScript : MonoBehaviour
{

    private bool bForward;
    private float fOriginalX;

    // Use this for initialization
    void Start()
    {
        bForward = true;
        fOriginalX = gameObject.transform.position.x;
    }

    // Update is called once per frame
    void Update()
    {
        if (bForward)
        {
            gameObject.transform.Translate(0.1f * Time.deltaTime, 0.0f, 0.0f);
            // At 0.1 units per second, the first leg to +5 takes about 50 seconds. Each later
            // sweep across the 10-unit span takes about 100 seconds.
            if (gameObject.transform.position.x > fOriginalX + 5.0f)
                bForward = false;
        }
        else
        {
            gameObject.transform.Translate(-0.1f * Time.deltaTime, 0.0f, 0.0f);
            if (gameObject.transform.position.x < fOriginalX - 5.0f)
                bForward = true;
        }
    }
}
