/*
 * Turns the object through repeated 90-degree rolls, first around x, then y, then z, with a
 * two-second pause after each roll. Meanwhile it bobs the object up and down around the height it
 * had at Start.
 */
using UnityEngine;

public class CandyEnemyRollScript : MonoBehaviour
{
    private enum RollState { ROLL_X_AXIS, ROLL_Y_AXIS, ROLL_Z_AXIS, PAUSE }

    private float fAcc;
    private float fPosY;
    private RollState rState;
    private RollState lastRoll;
    private float rTime;

    private readonly float fRollTime = 0.5f;
    private readonly float fPauseTime = 2.0f;

    // Use this for initialization
    void Start()
    {
        fAcc = 0.0f;
        fPosY = gameObject.transform.position.y;
        rState = RollState.PAUSE;
        rTime = fPauseTime;
        // Starting lastRoll at ROLL_Z_AXIS makes the first roll, after the opening two-second
        // pause, turn around x.
        lastRoll = RollState.ROLL_Z_AXIS;
    }

    // Update is called once per frame
    void Update()
    {
        rTime -= Time.deltaTime;

        Vector3 angles = Vector3.zero;

        switch (rState)
        {
            case RollState.PAUSE:
            {
                if (rTime <= 0.0f)
                {
                    // Each test reads lastRoll, not rState, so only one of them matches and the
                    // order stays x, y, z, x. Any time that overshot past zero is dropped when
                    // rTime is reset.
                    if (lastRoll == RollState.ROLL_Z_AXIS)
                        rState = RollState.ROLL_X_AXIS;
                    if (lastRoll == RollState.ROLL_X_AXIS)
                        rState = RollState.ROLL_Y_AXIS;
                    if (lastRoll == RollState.ROLL_Y_AXIS)
                        rState = RollState.ROLL_Z_AXIS;

                    lastRoll = rState;
                    rTime = fRollTime;
                }
                break;
            }
            case RollState.ROLL_X_AXIS:
            {
                if (rTime <= 0.0f)
                {
                    rState = RollState.PAUSE;
                    rTime = fPauseTime;
                    // On the frame the roll ends, the angle is set to 90. From the next frame the
                    // PAUSE case leaves angles at zero, so the object rests at no rotation.
                    angles.x = 90f;
                }
                else
                    angles.x = 90f * (rTime / fRollTime);

                break;
            }
            case RollState.ROLL_Y_AXIS:
            {
                if (rTime <= 0.0f)
                {
                    rState = RollState.PAUSE;
                    rTime = fPauseTime;
                    angles.y = 90f;
                }
                else
                    angles.y = 90f * (rTime / fRollTime);

                break;
            }
            case RollState.ROLL_Z_AXIS:
            {
                if (rTime <= 0.0f)
                {
                    rState = RollState.PAUSE;
                    rTime = fPauseTime;
                    angles.z = 90f;
                }
                else
                    angles.z = 90f * (rTime / fRollTime);

                break;
            }
        }

        gameObject.transform.rotation = Quaternion.Euler(angles);

        // fAcc grows by 3 per second, so the bob repeats about every 2.1 seconds with an amplitude
        // of 0.035.
        fAcc += 3.0f * Time.deltaTime;
        Vector3 pos = gameObject.transform.position;
        pos.y = fPosY + 0.035f * Mathf.Sin(fAcc);

        gameObject.transform.position = pos;
    }
}
