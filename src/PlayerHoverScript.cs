using UnityEngine;

/// <summary>
/// Bobs the object 0.05 units around Actor.GROUND_POSITION, with a period of about 2.1 s (3 radians
/// per second).
/// </summary>
public class PlayerHoverScript : MonoBehaviour
{
    private float fAcc;

    // Use this for initialization
    void Start()
    {
        fAcc = 0.0f;
    }

    // Update is called once per frame
    void Update()
    {
        fAcc += 3.0f * Time.deltaTime;
        Vector3 pos = gameObject.transform.position;
        pos.y = Actor.GROUND_POSITION + 0.05f * Mathf.Sin(fAcc);

        gameObject.transform.position = pos;
    }
}
