/*
 * Popup warning that a deck is incomplete: Start clears every navigation button's pressed state,
 * and SetUncompleteText chooses the hero message term or the general one.
 */
using I2.Loc;
using System;
using UnityEngine;

public class CompleteDeckPopup : MonoBehaviour
{
    public ClickButtonNavigation[] navigationButtons;
    public Action resultCallback;
    public Localize popupText;

    private void Start()
    {
        for (int i = 0; i < navigationButtons.Length; i++)
        {
            navigationButtons[i].pressedState = false;
        }
    }

    public void SetUncompleteText(bool isHero)
    {
        popupText.SetTerm(isHero ? "MenuDeck/HUD/UnfinishedDeckHero" : "MenuDeck/HUD/UnfinishedDeck");
    }
}
