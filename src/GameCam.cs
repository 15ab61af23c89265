using UnityEngine;

/// <summary> Game Camera Class </summary>
/// $Rendering$ Derived MonoBehaviour
public class GameCam : MonoBehaviour
{
    /// <summary> Called before the first frame update. </summary>
    private void Start()
    {
    }

    /// <summary> Called once per frame. </summary>
    private void Update()
    {
        // Multi-touch is ignored. Lifting all fingers restores the camera.
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);

            if (touch.phase == TouchPhase.Began)
            {
                // A drag starts only when the touch begins in the central 10% band of the screen,
                // 45% to 55% on each axis.
                if (touch.position.x < Screen.width * 0.55f &&
                    touch.position.x > Screen.width * 0.45f &&
                    touch.position.y < Screen.height * 0.55f &&
                    touch.position.y > Screen.height * 0.45f)
                {
                    dragging = true;
                    oldScreenPos = touch.position;
                    oldCameraPos = Camera.main.transform.position;
                }
            }

            else if (touch.phase == TouchPhase.Moved)
            {
                if (dragging)
                {
                    // Pixels are turned into world units: orthographicSize times 2 is the view
                    // height. With size 5 on 1000 pixels, a 100-pixel drag moves the camera 1
                    // unit. The sign is negated so the board follows the finger.
                    Vector3 offset = -(touch.position - oldScreenPos) *
                        Camera.main.orthographicSize / Camera.main.pixelHeight * 2f;
                    // The offset is applied from the saved start position, not added each frame,
                    // so it does not build up.
                    Camera.main.transform.position = oldCameraPos + Camera.main.transform.TransformDirection(offset);
                }
            }
        }

        if (Input.touchCount == 0 && dragging)
        {
            dragging = false;
            // The peek is temporary: the camera snaps back to where it was when the drag began.
            Camera.main.transform.position = oldCameraPos;
        }
    }

    /// <summary> Dragging flag. </summary>
    private bool dragging;
    /// <summary> The old screen position. </summary>
    private Vector2 oldScreenPos;
    /// <summary> The old camera position. </summary>
    private Vector3 oldCameraPos;
}
