/*
 * Runs the same x, y, z roll cycle with two-second pauses, but writes the rotation only inside the
 * state cases. It also bobs the object around Actor.GROUND_POSITION rather than around its own
 * starting height.
 */
using UnityEngine;

public class EnemyRollScript : MonoBehaviour
{
    private enum RollState { ROLL_X_AXIS, ROLL_Y_AXIS, ROLL_Z_AXIS, PAUSE }

    private float fAcc;
    private RollState rState;
    private RollState lastRoll;
    private float rTime;

    private readonly float fRollTime = 0.5f;
    private readonly float fPauseTime = 2.0f;

    // Use this for initialization
    void Start()
    {
        fAcc = 0.0f;
        rState = RollState.PAUSE;
        rTime = fPauseTime;
        // Because lastRoll starts at ROLL_Z_AXIS, the first roll after the opening pause is around
        // x.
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
                    // Each test checks lastRoll, not rState, so only one of them fires and the
                    // axes follow the order x, y, z, x. Overshoot below zero is discarded when
                    // rTime is reset.
                    if (lastRoll == RollState.ROLL_Z_AXIS)
                        rState = RollState.ROLL_X_AXIS;
                    if (lastRoll == RollState.ROLL_X_AXIS)
                        rState = RollState.ROLL_Y_AXIS;
                    if (lastRoll == RollState.ROLL_Y_AXIS)
                        rState = RollState.ROLL_Z_AXIS;

                    lastRoll = rState;
                    rTime = fRollTime;
                    // angles is still zero here, so the rotation is reset to none for the single
                    // frame that ends the pause.
                    gameObject.transform.rotation = Quaternion.Euler(angles);
                }
                break;
            }
            case RollState.ROLL_X_AXIS:
            {
                if (rTime <= 0.0f)
                {
                    rState = RollState.PAUSE;
                    rTime = fPauseTime;
                    angles.x = 90f;
                    // The pause frames that follow leave the rotation untouched, so the object
                    // holds this 90-degree pose for the whole pause.
                    gameObject.transform.rotation = Quaternion.Euler(angles);
                }
                else
                {
                    // The angle falls with the remaining time: 0.5 left gives 90, 0.25 gives 45,
                    // and values near zero give almost no rotation.
                    angles.x = 90f * (rTime / fRollTime);
                    gameObject.transform.rotation = Quaternion.Euler(angles);
                }

                break;
            }
            case RollState.ROLL_Y_AXIS:
            {
                if (rTime <= 0.0f)
                {
                    rState = RollState.PAUSE;
                    rTime = fPauseTime;
                    angles.y = 90f;
                    gameObject.transform.rotation = Quaternion.Euler(angles);
                }
                else
                {
                    angles.y = 90f * (rTime / fRollTime);
                    gameObject.transform.rotation = Quaternion.Euler(angles);
                }

                break;
            }
            case RollState.ROLL_Z_AXIS:
            {
                if (rTime <= 0.0f)
                {
                    rState = RollState.PAUSE;
                    rTime = fPauseTime;
                    angles.z = 90f;
                    gameObject.transform.rotation = Quaternion.Euler(angles);
                }
                else
                {
                    angles.z = 90f * (rTime / fRollTime);
                    gameObject.transform.rotation = Quaternion.Euler(angles);
                }

                break;
            }
        }

        fAcc += 3.0f * Time.deltaTime;
        Vector3 pos = gameObject.transform.position;
        // fAcc grows by 3 per second, so one bob of 0.05 above and below Actor.GROUND_POSITION
        // lasts about 2.1 seconds.
        pos.y = Actor.GROUND_POSITION + 0.05f * Mathf.Sin(fAcc);

        gameObject.transform.position = pos;
    }
}
