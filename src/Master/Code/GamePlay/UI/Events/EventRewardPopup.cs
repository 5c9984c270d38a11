/*
 * Shows a popup describing the two faction rewards of a timed event. After the base popup has
 * opened, it fills one localized line of text per faction and spawns a preview for each reward id,
 * parented under the popup at a set local position and scale. Each reward id is looked up first as
 * a card and then as a cosmetic, and the Legion cardback cosmetic gets its own text in both the
 * label and the preview. Closing destroys the spawned previews before running the base close
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using I2.Loc;

public class EventRewardPopup : PopupMenu
{
    public TextMeshPro rewardText1;
    public TextMeshPro rewardText2;
    public Vector3 reward1LocalPos;
    public Vector3 reward2LocalPos;

    /// <summary>
    /// Preview objects spawned on open, kept so that ClosePopup can destroy them; a slot stays
    /// empty if its reward id matched neither a card nor a cosmetic.
    /// </summary>
    private GameObject factionCard1;
    private GameObject factionCard2;

    private EventsMenuManager manager;
    public float rewardCardScale = 1.7f;

    /// <summary>
    /// The manager is stored before anything else because every reward lookup below reads
    /// manager.playerData. Texts and previews are only filled in after the base open coroutine has
    /// finished.
    /// </summary>
    public IEnumerator OpenPopup(float timeToOpen, EventsMenuManager manager, TimedEventMainData eventData) {
        this.manager = manager;
        yield return StartCoroutine(OpenPopup(timeToOpen, false));

        SetRewardInfoText(eventData);

        SetReward(eventData.faction1Data.FactionRewardCardId, reward1LocalPos, ref factionCard1);
        SetReward(eventData.faction2Data.FactionRewardCardId, reward2LocalPos, ref factionCard2);
    }

    public void ClosePopup(float timeToClose) {
        // Unity's bool conversion on objects skips both null slots and objects that were already
        // destroyed.
        if (factionCard1) Destroy(factionCard1);
        if (factionCard2) Destroy(factionCard2);

        StartCoroutine(base.ClosePopup(timeToClose));
    }

    public void OnClickCloseEventRewardInfo() {
        ClosePopup(0.1f);
    }

    private void SetRewardInfoText(TimedEventMainData eventData) {
        rewardText1.text = GetFactionRewardText(eventData.faction1Data.FactionArmy, eventData.faction1Data.FactionRewardCardId);
        rewardText2.text = GetFactionRewardText(eventData.faction2Data.FactionArmy, eventData.faction2Data.FactionRewardCardId);
    }

    /// <summary>
    /// A card id gives the card text and any other id gives the cosmetic text, and a Legion
    /// cardback cosmetic overrides both. The "{[0]}" placeholder is then replaced with the faction
    /// sprite tag, two spaces and the faction name; a null or empty translation is returned
    /// unchanged.
    /// </summary>
    private string GetFactionRewardText(EventArmy eventArmy, string rewardId) {
        RawCardScript rewardCard = manager.playerData.GetRawCardFromId(rewardId);
        string faction = GameStaticData.CardArmyEventToTextSprite(eventArmy) + "  " + GameStaticData.GetEventFactionName(eventArmy);
        string rewardText = (rewardCard == null) ? LocalizationManager.GetTranslation("Event_Description/EventFactionRewardCosmetic") : LocalizationManager.GetTranslation("Event_Description/EventFactionRewardCard");
        CosmeticItem cosmetic = manager.playerData.GetCosmeticItem(rewardId);
        if (cosmetic != null && cosmetic.type == CosmeticType.cardback && cosmetic.cardArmy == CardArmy.Legion) {
            rewardText = LocalizationManager.GetTranslation("Event_Description/EventFactionRewardLegion");
        }
        if(!string.IsNullOrEmpty(rewardText)){
            rewardText = rewardText.Replace("{[0]}", faction);
        }
        return rewardText;
    }

    /// <summary>
    /// Cards take precedence over cosmetics. Cards sort on "GameFX" at order 35, while cosmetics
    /// use the "Settings" layer. If the id matches neither, an error is logged, rewardObj is left
    /// untouched and no transform is applied.
    /// </summary>
    private void SetReward(string rewardId, Vector3 rewardLocalPos, ref GameObject rewardObj) {
        RawCardScript rewardCard = manager.playerData.GetRawCardFromId(rewardId);
        CosmeticItem cosmetic = manager.playerData.GetCosmeticItem(rewardId);
        if (rewardCard != null) {
            BasicCardUI card = Instantiate(manager.playerData.cardUiPrefab.Load() as BasicCardUI);
            card.SetRawCardData(rewardCard, manager.cardSprites, false, false);
            card.ShowDescriptionInmediate(false);
            card.SetSortingLayer("GameFX");
            card.SetSortingOrder(35);
            rewardObj = card.gameObject;
        } else if (cosmetic != null) {
            BasicCosmeticUI cosmeticUI = Instantiate(manager.playerData.cosmeticUiPrefab.Load() as BasicCosmeticUI);
            cosmeticUI.SetRawCardData(cosmetic, manager.cardSprites);
            cosmeticUI.SetBaseDescriptionText();
            if (cosmetic.type == CosmeticType.cardback && cosmetic.cardArmy == CardArmy.Legion) {
                cosmeticUI.SetLegionText();
            }
            cosmeticUI.ShowDescriptionInmediate(false);
            cosmeticUI.SetSortingLayer("Settings");
            rewardObj = cosmeticUI.gameObject;
        } else {
            CustomDebug.LogError("Can't find reward for faction with id " + rewardId);
            return;
        }
        SetRewardTransform(rewardLocalPos, ref rewardObj);
    }

    /// <summary>
    /// The preview is reparented first so that the scale and position that follow are relative to
    /// the popup; with the default rewardCardScale of 1.7 the local scale becomes (1.7, 1.7, 1.7).
    /// </summary>
    private void SetRewardTransform(Vector3 rewardLocalPos, ref GameObject rewardObj) {
        rewardObj.transform.SetParent(transform);
        rewardObj.transform.localScale = Vector3.one * rewardCardScale;
        rewardObj.transform.localPosition = rewardLocalPos;
    }
}
