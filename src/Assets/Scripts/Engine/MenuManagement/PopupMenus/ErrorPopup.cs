/*
 * Shows a confirmation popup that carries an error message.
 */
using TMPro;
using UnityEngine;

public class ErrorPopup : ConfirmationPopup
{
    public TextMeshPro errorMsgText;
    public float timeToOpen;

    /// <summary>
    /// Display error message
    /// </summary>
    public void DisplayError(string errorMsg)
    {
        // Activate first, because Unity cannot start a coroutine on an inactive object.
        gameObject.SetActive(true);
        StartCoroutine(OpenPopup(timeToOpen));
        errorMsgText.text = errorMsg;
    }
}
