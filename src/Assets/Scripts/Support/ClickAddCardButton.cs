/*
 * Only the macOS and Windows editors keep this button; when a touch is released on it, the button
 * sends its card to the target.
 */
using UnityEngine;

public class ClickAddCardButton : MonoBehaviour
{
    public GameObject target;
    public string message = "OnClick";
    public RawCardScript cardToAdd;

    void Awake()
    {
        // On any other platform the object deactivates itself in Awake, so the button does not
        // exist at runtime.
        if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)
        {
            this.gameObject.SetActive(false);
        }
    }

    public void OnTouchUpAsButton(Vector2 originalTouchPosition)
    {
        // The card is the message argument, and a target without a matching method is ignored.
        if (target)
            target.SendMessage(message, cardToAdd, SendMessageOptions.DontRequireReceiver);
    }
}
