/*
 * Shows a text message in a popup, with or without its button group, and reports OK as true and
 * Cancel as false to the callback stored by ShowMessage. ShowMessageNoButtons leaves any earlier
 * callback in place. SetLayer gives every mesh and sprite renderer under the popup the same
 * sorting order.
 */
using System;
using TMPro;
using UnityEngine;

public class MessagePopup : PopupMenu
{
    public TextMeshPro messageText;

    public GameObject buttonsGroup = null;

    public ButtonSounds buttonSound;

    private Action<bool> result = null;

    /// <summary>
    /// Replaces any earlier callback, which stays stored after a click, so each further click calls
    /// it again.
    /// </summary>
    public void ShowMessage(string message, Action<bool> callback)
    {
        buttonsGroup.gameObject.SetActive(true);
        result = callback;
        DisplayMessage(message);
    }

    public void ShowMessageNoButtons(string message)
    {
        buttonsGroup.gameObject.SetActive(false);
        DisplayMessage(message);
    }

    public void SetLayer(int layer)
    {
        MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < meshRenderers.Length; i++)
            meshRenderers[i].sortingOrder = layer;

        SpriteRenderer[] spriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < spriteRenderers.Length; i++)
            spriteRenderers[i].sortingOrder = layer;
    }

    void DisplayMessage(string message)
    {
        if (messageText != null)
            messageText.text = message;
    }

    #region Clicks

    public void OnOkClick()
    {
        if (result != null)
            result(true);
    }

    public void OnCancelClick()
    {
        if (result != null)
            result(false);
    }

    #endregion

    #region Audio

    public void PlayButtonSound()
    {
        SoundAsset sound = GameStaticData.GetStaticSound(buttonSound);
        if (audioSource != null && sound != null)
            audioSource.PlayOneShot(sound.clip, sound.volume);
    }

    #endregion
}
