/*
 * A single persistent instance updates static fields that other scripts read; later copies destroy
 * themselves in Awake. A press picks the touched object once. While the button is held, that
 * object gets drag messages and one exit message each time the pointer leaves it. On release it
 * gets OnTouchUp, and OnTouchUpAsButton only if the pointer is still over it. Hit tests use the
 * main camera and take the first of up to 16 colliders at the point.
 */
using UnityEngine;

// The game's input. Each frame, before the other scripts' Update, it reads the pointer (mouse button 0 or the first finger),
// keeps the state the game polls, and sends OnTouchDown / OnTouchDrag / OnTouchExit / OnTouchUp / OnTouchUpAsButton,
// with the screen position, to the topmost 2D collider that was pressed.
[DefaultExecutionOrder(-1000)]
public class TouchInputManager : MonoBehaviour
{
    public static bool touchPressed;
    public static Vector2 touchPosition;
    public static TouchPhase touchPhase = TouchPhase.Ended;
    public static Transform getLastObjectTouched;

    private static TouchInputManager instance;
    /// <summary>
    /// A reused buffer for OverlapPointNonAlloc, so hit tests allocate nothing; more than 16
    /// colliders at a point are not reported.
    /// </summary>
    private readonly Collider2D[] hits = new Collider2D[16];
    private GameObject touchedObject;
    private bool overTouchedObject;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        // Kept to tell Moved from Stationary while the button is held.
        Vector2 previousPosition = touchPosition;
        touchPosition = Input.mousePosition;
        touchPressed = Input.GetMouseButton(0);
        bool began = Input.GetMouseButtonDown(0);

        if (began)
        {
            touchPhase = TouchPhase.Began;
            touchedObject = GetObjectUnderPointer();
            overTouchedObject = true;
            getLastObjectTouched = touchedObject != null ? touchedObject.transform : null;
            Send(touchedObject, "OnTouchDown");
        }
        else if (touchPressed)
        {
            // Any change of pointer position, however small, counts as Moved.
            touchPhase = (touchPosition - previousPosition).sqrMagnitude > 0f ? TouchPhase.Moved : TouchPhase.Stationary;
            if (touchedObject != null)
            {
                Send(touchedObject, "OnTouchDrag");
                // overTouchedObject starts true at the press, so OnTouchExit is sent once per
                // leaving; coming back over the object rearms it, and no enter message is sent.
                bool over = GetObjectUnderPointer() == touchedObject;
                if (overTouchedObject && !over)
                {
                    Send(touchedObject, "OnTouchExit");
                }
                overTouchedObject = over;
            }
        }

        // Checked apart from the press branch, so a press and a release in the same frame send
        // OnTouchDown and then OnTouchUp.
        if (Input.GetMouseButtonUp(0))
        {
            touchPhase = TouchPhase.Ended;
            // Cleared before the messages go out, so no drag message reaches the released object
            // on later frames.
            GameObject released = touchedObject;
            touchedObject = null;
            if (released != null)
            {
                Send(released, "OnTouchUp");
                // Rechecked after OnTouchUp, since Unity compares a destroyed object equal to
                // null.
                if (released != null && GetObjectUnderPointer() == released)
                {
                    Send(released, "OnTouchUpAsButton");
                }
            }
        }
    }

    private GameObject GetObjectUnderPointer()
    {
        Camera cam = Camera.main;
        // With no camera tagged MainCamera, nothing is hit and every message is skipped.
        if (cam == null)
        {
            return null;
        }
        Vector2 worldPoint = cam.ScreenToWorldPoint(touchPosition);
        return Physics2D.OverlapPointNonAlloc(worldPoint, hits) > 0 ? hits[0].gameObject : null;
    }

    private void Send(GameObject target, string message)
    {
        if (target != null)
        {
            target.SendMessage(message, touchPosition, SendMessageOptions.DontRequireReceiver);
        }
    }
}
