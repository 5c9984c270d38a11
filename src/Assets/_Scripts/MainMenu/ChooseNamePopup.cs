/*
 * Name-entry popup: Setup stores the GameMenuManager and prefills the input, and both click
 * handlers forward to that manager, so Setup must run first.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using DG.Tweening;

public class ChooseNamePopup : PopupMenu
{
    public TMP_InputField nameInput;
    public GameMenuManager manager;
    public TextMeshPro chooseNameInstructionsText;

    public void Setup (GameMenuManager mgr)
    {
        manager = mgr;

        // A null or empty social name leaves the input's existing text as it is.
        if (!string.IsNullOrEmpty(manager.playerData.playerNameSocial))
        {
            nameInput.text = manager.playerData.playerNameSocial;
        }
    }

    public void ClickCloseNamePopup ()
    {
        manager.ClickCloseNamePopup();
    }

    public void ClickChooseName ()
    {
        manager.ClickChooseName(nameInput.text);
    }
}
