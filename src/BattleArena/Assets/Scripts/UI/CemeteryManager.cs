/*
 * Runs the battle's cemetery panel. It holds the discarded cards, a log of recent actions shown as
 * linked text rows, and an enlarged preview of a card the user taps in that log. Setup must run
 * first, because it creates the lists and caches each row's background. AddActionToCemetery
 * refills the rows newest first and puts each action's list index into its links. OnTouchDown uses
 * that index to find the action and show its acting or target card through DisplayCard.
 * DisplayCemeteryActions opens or closes the panel, and StopDisplayingCemetery hides it and
 * destroys the preview.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using I2.Loc;

public class CemeteryManager : MonoBehaviour {
    public BattleManager manager;
    public TextMeshPro[] cemeteryActions;
    public Sprite playerActionBg;
    public Sprite enemyActionBg;
    /// <summary>
    /// Background renderer for each text row, matched to cemeteryActions by index.
    /// </summary>
    private SpriteRenderer[] cemeteryActionsBgs;
    public float initialX;
    public float finalX;
    /// <summary>
    /// Holds at most one preview card, since DisplayCard only adds one when the list is empty and
    /// only uses element 0.
    /// </summary>
    private List<BasicCardUI> _cardToDisplay;
    /// <summary>
    /// True while the panel is open, which lets DisplayCemeteryActions work as a toggle.
    /// </summary>
    private bool displayingCemeteryActionsFlag;

    public List<CardScript> cemeteryCardList { get; private set; }

    public void Setup () {
        cemeteryCardList = new List<CardScript>();
        newCemeteryActionList = new List<CemeteryAction>();
        gameObject.SetActive(false);

        // Row backgrounds are looked up among each row's children once, here, and reused on every
        // refresh.
        cemeteryActionsBgs = new SpriteRenderer[cemeteryActions.Length];
        for (var i = 0; i < cemeteryActions.Length; i++) {
            cemeteryActions[i].gameObject.SetActive(false);
            cemeteryActionsBgs[i] = cemeteryActions[i].gameObject.GetComponentInChildren<SpriteRenderer>();
        }
        manager.cardToDisplayAbilities.gameObject.SetActive(false);
        ClearCardToDisplay();
    }

    private void ClearCardToDisplay () {
        if (_cardToDisplay == null) {
            _cardToDisplay = new List<BasicCardUI>();
        }
        // Destroys the preview objects immediately, going backwards, then empties the list so
        // DisplayCard builds a fresh one next time.
        if (_cardToDisplay.Count > 0) {
            for (var i = _cardToDisplay.Count - 1; i >= 0; i--) {
                DestroyImmediate(_cardToDisplay[i].gameObject);
            }
        }
        _cardToDisplay.Clear();
    }

    public void AddCardToCemetery (CardScript card) {
        cemeteryCardList.Add(card);
        card.transform.parent = this.transform;
        // The cemetery position is the count after adding, so the first card gets 1 and the third
        // gets 3.
        card.SetAsCemetery(GetCemeterySize());
        // The card is reparented under the cemetery and hidden; it is kept in the list but not
        // shown.
        card.gameObject.SetActive(false);
    }

    public void RemoveFromCemeteryList (CardScript card) {
        // A missing card logs an error and is otherwise ignored.
        if (cemeteryCardList.Contains(card)) {
            cemeteryCardList.Remove(card);
        } else {
            CustomDebug.LogError("Can't find card in cemetery that needs to be removed "+card.cardName);
        }
    }

    private int GetCemeterySize () {
        return cemeteryCardList.Count;
    }

    /// <summary>
    /// Rows are filled newest first. With 5 actions and 3 rows, rows 0, 1 and 2 show actions 4, 3
    /// and 2. With 1 action, rows 1 and 2 are hidden.
    /// </summary>
    public void AddActionToCemetery (CemeteryAction newAction) {
        newCemeteryActionList.Add(newAction);
        var index = newCemeteryActionList.Count - 1;
        for (var i = 0; i < cemeteryActions.Length; i++) {
            if (index >= 0) {
                // The action's list index, not the row number, goes into the link ids, so a tap
                // finds the right action after later refreshes.
                cemeteryActions[i].text = GetActionText(newCemeteryActionList[index],index);
                cemeteryActions[i].gameObject.SetActive(true);
                cemeteryActionsBgs[i].sprite = newCemeteryActionList[index].actingCardIsPlayer ? playerActionBg : enemyActionBg;
                index--;
            } else {
                cemeteryActions[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Full action history in the order it arrived. After Setup it only grows, so link indices stay
    /// valid.
    /// </summary>
    private List<CemeteryAction> newCemeteryActionList;

    public void DisplayCemeteryActions () {
        CustomDebug.Log("Should DisplayCemeteryActions. displayingCemeteryActionsFlag "+displayingCemeteryActionsFlag);
        // A second call while the panel is open closes it instead.
        if (displayingCemeteryActionsFlag) {
            StopDisplayingCemetery();
            return;
        }
        manager.shade.SwitchShade(true,true);
        // The panel starts at initialX and slides to finalX over half a second with DOTween.
        transform.position = new Vector3(initialX, transform.position.y, transform.position.z);
        gameObject.SetActive(true);
        transform.DOMoveX(finalX, 0.5f);
        displayingCemeteryActionsFlag = true;
        // Any ability panel still showing is hidden when the log opens.
        manager.cardToDisplayAbilities.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds a localized row from the action type and whether the action has a target. The
    /// template's {0} gets the acting card and {1} the target. Each name is bold and wrapped in a
    /// TextMeshPro link whose id is "side,actionIndex", so "1,4" means the target of action 4. Any
    /// other combination returns an empty string.
    /// </summary>
    private string GetActionText (CemeteryAction cemeteryAction, int actionIndex) {
        var returnText = string.Empty;
        if (cemeteryAction.actionType == CemeteryActionType.attack) {
            returnText = LocalizationManager.GetTermTranslation("Battle/Cemetery/ActionAttack");
            returnText = string.Format(returnText, "<b><link=\"0," + actionIndex.ToString () + "\">"
                + cemeteryAction.actingCard.GetLocalizedCardName () + "</link></b>",
                "<b><link=\"1," + actionIndex.ToString () + "\">"
                + cemeteryAction.targetCard.GetLocalizedCardName () + "</link></b>");
        } else if (cemeteryAction.actionType == CemeteryActionType.playCard
            && cemeteryAction.targetCard == null) {
                // Untargeted plays pick the term by which side acted.
                returnText = cemeteryAction.actingCardIsPlayer ?
                    LocalizationManager.GetTermTranslation("Battle/Cemetery/ActionYouPlay")
                    : LocalizationManager.GetTermTranslation("Battle/Cemetery/ActionOpponentPlays");
                returnText = string.Format(returnText, "<b><link=\"0," + actionIndex.ToString () + "\">"
                    + cemeteryAction.actingCard.GetLocalizedCardName () + "</link></b>");
        } else if (cemeteryAction.actionType == CemeteryActionType.playCard
            && cemeteryAction.targetCard != null) {
                // Targeted plays also pick the term by side, and fill both the acting and target
                // links.
                returnText = cemeteryAction.actingCardIsPlayer ?
                    LocalizationManager.GetTermTranslation("Battle/Cemetery/ActionTargetedYouPlay")
                    : LocalizationManager.GetTermTranslation("Battle/Cemetery/ActionTargetedOpponentPlay");
                returnText = string.Format(returnText, "<b><link=\"0," + actionIndex.ToString () + "\">"
                    + cemeteryAction.actingCard.GetLocalizedCardName () + "</link></b>",
                    "<b><link=\"1," + actionIndex.ToString () + "\">"
                    + cemeteryAction.targetCard.GetLocalizedCardName () + "</link></b>");
        } else if (cemeteryAction.actionType == CemeteryActionType.cardAbility
            && cemeteryAction.targetCard == null) {
                returnText = LocalizationManager.GetTermTranslation("Battle/Cemetery/ActionAbility");
                returnText = string.Format(returnText, "<b><link=\"0," + actionIndex.ToString () + "\">"
                    + cemeteryAction.actingCard.GetLocalizedCardName () + "</link></b>");
        } else if (cemeteryAction.actionType == CemeteryActionType.cardAbility
            && cemeteryAction.targetCard != null) {
                returnText = LocalizationManager.GetTermTranslation("Battle/Cemetery/ActionTargetedAbility");
                returnText = string.Format(returnText, "<b><link=\"0," + actionIndex.ToString () + "\">"
                    + cemeteryAction.actingCard.GetLocalizedCardName () + "</link></b>",
                    "<b><link=\"1," + actionIndex.ToString () + "\">"
                    + cemeteryAction.targetCard.GetLocalizedCardName () + "</link></b>");
        }
        return returnText;
    }

    /// <summary>
    /// Closing also destroys the preview card, so the next tap creates a new one.
    /// </summary>
    public void StopDisplayingCemetery () {
        gameObject.SetActive(false);
        CustomDebug.Log("Should StopDisplayingCemetery");
        displayingCemeteryActionsFlag = false;
        manager.shade.SwitchShade(false,true);
        manager.cardToDisplayAbilities.gameObject.SetActive(false);
        ClearCardToDisplay();
    }

    /// <summary>
    /// Checks each row for a link under the touch point, using the main camera. The first link
    /// found is shown and ends the search.
    /// </summary>
    private void OnTouchDown (Vector2 originalTouchPosition) {
        CustomDebug.Log("OnTouchDown on cemetery link");
        for (var i = 0; i < cemeteryActions.Length; i++) {
            var linkIndex = TMP_TextUtilities.FindIntersectingLink(cemeteryActions[i], originalTouchPosition, manager.mainCamera);
            if (linkIndex != -1) {
                var linkInfo = cemeteryActions[i].textInfo.linkInfo[linkIndex];
                // The link id holds a side flag (0 for the acting card, 1 for the target) and an
                // index into newCemeteryActionList.
                var arguments = linkInfo.GetLinkID().Split(',');
                var linkActionIndex = int.Parse(arguments[1]);
                var linkCemeteryAction = newCemeteryActionList[linkActionIndex];
                RawCardScript cardToDisplay = null;
                if (arguments[0] == "0") {
                    cardToDisplay = linkCemeteryAction.actingCard;
                } else if (arguments[0] == "1") {
                    cardToDisplay = linkCemeteryAction.targetCard;
                }
                DisplayCard(cardToDisplay);
                return;
            }
        }
    }

    private void DisplayCard (RawCardScript rawCard) {
        // Creates the preview on first use, or after it was cleared, and reuses it on later taps.
        if (_cardToDisplay == null || _cardToDisplay.Count <= 0) {
            _cardToDisplay = new List<BasicCardUI>();
            _cardToDisplay.Add(CreateDisplayCard());
        }

        _cardToDisplay[0].SetRawCardData(rawCard, manager.cardSprites,false);
        _cardToDisplay[0].ShowDescriptionInmediate(false);
        _cardToDisplay[0].gameObject.SetActive(true);
        DisplayCardTraits(rawCard);
    }

    /// <summary>
    /// Loads the card UI prefab and parents it to the panel at 1.8 scale and a fixed local
    /// position. It goes on the GameFX sorting layer so it draws above the panel.
    /// </summary>
    private BasicCardUI CreateDisplayCard () {
        var newCard = Instantiate(manager.playerData.cardUiPrefab.Load() as BasicCardUI);
        newCard.transform.SetParent(transform);
        newCard.transform.localScale = 1.8f * Vector3.one;
        newCard.transform.localPosition = new Vector3(5.8f, 0.3f, 0f);
        newCard.SetSortingLayer("GameFX");
        return newCard;
    }

    /// <summary>
    /// Moves the abilities panel from the preview by the device's X offset times 1.06 and by its Y
    /// offset. For example, an X offset of 2 places it 2.12 units along X from the card.
    /// </summary>
    private void DisplayCardTraits (RawCardScript card) {
        if (_cardToDisplay == null || _cardToDisplay.Count <= 0) {
            return;
        }
        var offset = manager.DeviceVariables().displayAbilitiesXOffset;
        manager.cardToDisplayAbilities.transform.position = new Vector2(_cardToDisplay[0].transform.position.x + (offset * 1.06f), _cardToDisplay[0].transform.position.y+manager.DeviceVariables().displayAbilitiesYOffset);
        manager.cardToDisplayAbilities.gameObject.SetActive(true);
        manager.cardToDisplayAbilities.DisplayRawCardAbilities(card, _cardToDisplay[0].transform.position,0f);
    }
}
