/*
 * Runs one side's hand of cards and its opening mulligan for a battle driven by BattleManager.
 * Cards enter currentHand through the add coroutines, which send a card to the cemetery instead
 * when the hand already holds maxCardsInHand; accepted cards get sorting, parenting and any
 * matching hand effects, and DisplayHand then lays out the whole hand again. The mulligan runs in
 * order: AddCardsToMulligan deals the cards, discards are marked through the card UI or
 * SetMulliganCardsToDiscard, FinishMulligan swaps marked cards back into the deck, and
 * CompleteMulliganPhase moves the rest into currentHand. Hand effects kept in activeEffects are
 * pushed onto matching cards when they are added or when a card arrives, and RemoveHandEffectAt
 * strips them from cards when they expire.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public class PlayerHand : MonoBehaviour {

    public Camera mainCamera;
    public BattleManager manager;
    public bool isPlayer;
    public GameObject drawnCard;
    public TextMeshPro cardsInHandText;

    /// <summary>
    /// Set while DisplayHand or DisplayHandMinusCard waits out the positioning time; callers read
    /// it through IsDoingAnim.
    /// </summary>
    private bool animFlag = false;
    /// <summary>
    /// Compared with the hovered slot in DisplayHandWithCardSpace to skip a relayout; DisplayHand
    /// sets it to -100, a value GetClosestInHandSlot's slot is compared against.
    /// </summary>
    private int lastEmptySlot;

    public List<HandEffect> activeEffects { get; protected set; }

    public List<CardScript> currentHand { get; private set; }
    public List<CardScript> currentMulligan { get; private set; }
    public bool stopMulliganFlag { get; set; }

    /// <summary>
    /// Per-side draw duration, used both for the draw animation and to pace the mulligan deal.
    /// </summary>
    private float timeToDraw { get {
            return isPlayer ? manager.globalVars.timeToDrawPlayerCard : manager.globalVars.timeToDrawEnemyCard;
	    } }

    /// <summary>
    /// currentHand and activeEffects exist only after this runs, so the add and effect methods
    /// throw NullReferenceException if called earlier; currentMulligan stays null until
    /// AddCardsToMulligan.
    /// </summary>
    void Start () {
        currentHand = new List<CardScript>();
        activeEffects = new List<HandEffect>();
        stopMulliganFlag = false;
    }

    /// <summary>
    /// The draw animation plays before the capacity check, so a card drawn into a full hand is
    /// still shown at the drawn position before it goes to the cemetery. Only the player side shows
    /// the hand-full tip here.
    /// </summary>
    public IEnumerator AddDrawnCardToHand(CardScript card) {
        Vector3 targetPos = isPlayer ? manager.globalVars.playerCardDrawnPos : manager.globalVars.enemyCardDrawnPos;

        card.SetSortingLayer("Hand");
        yield return StartCoroutine(card.DrawCard(targetPos, Vector3.one * manager.globalVars.cardDrawnScale, timeToDraw));

        if (currentHand.Count >= manager.scenarioVariables.maxCardsInHand) {
            CustomDebug.Log("Hand is full");
            if (isPlayer) {
                manager.ShowTip(I2.Loc.LocalizationManager.GetTermTranslation("Battle/Tips/HandFull"));
            }
            
            yield return StartCoroutine(card.SendToCemetery());
            yield break;
        }

        // The card is added before SetupCardInHand, so the sorting order computed there already
        // counts this card.
        currentHand.Add(card);
        SetupCardInHand(card);

        // Short extra pause for the player in tutorial matches before the hand is laid out again.
        if (isPlayer && manager.IsTutorialMatch()) {
            yield return new WaitForSeconds(0.1f);
        }

        yield return StartCoroutine(DisplayHand(currentHand));
    }

    /// <summary>
    /// Same capacity rule as a draw but with no draw animation; here the hand-full tip is shown for
    /// either side.
    /// </summary>
    public IEnumerator AddCardNotDrawnToHand(CardScript card) {
        if (currentHand.Count >= manager.scenarioVariables.maxCardsInHand) {
            CustomDebug.Log("Hand is full");
            manager.ShowTip(I2.Loc.LocalizationManager.GetTermTranslation("Battle/Tips/HandFull"));
            yield return StartCoroutine(card.SendToCemetery());
            yield break;
        }

        currentHand.Add(card);
        SetupCardInHand(card);
        
        yield return StartCoroutine(DisplayHand(currentHand));

    }

    /// <summary>
    /// Capacity is checked before the insert, so a full hand never grows. List.Insert throws
    /// ArgumentOutOfRangeException if indexInHand is negative or larger than the current count.
    /// </summary>
    public IEnumerator AddCardNotDrawnToHandAtIndex(CardScript card, int indexInHand) {
        if (currentHand.Count >= manager.scenarioVariables.maxCardsInHand) {
            CustomDebug.Log("Hand is full");
            manager.ShowTip(I2.Loc.LocalizationManager.GetTermTranslation("Battle/Tips/HandFull"));
            yield return StartCoroutine(card.SendToCemetery());
            yield break;
        }

        currentHand.Insert(indexInHand, card);
        SetupCardInHand(card);

        yield return StartCoroutine(DisplayHand(currentHand));

    }

    /// <summary>
    /// Deals the opening cards. Example: startingHand 3, hero modifier +1, going second with
    /// secondExtraCards 1, and a hero starting card: whispers 1 and warlord 1, so warlord becomes 0
    /// and base 4, giving 4+1+0 = 5 cards. The whispers count is not added to the total; it only
    /// labels the first card.
    /// </summary>
    public IEnumerator AddCardsToMulligan(bool goesFirst) {
        int baseCards = GetBaseCardsInHandCount(isPlayer);
        int warlordCards = GetHeroExtraCardsCount(manager.GetHero(isPlayer).rawCardData);
        int secondTurnCards = GetSecondExtraCardsCount(goesFirst);
        int whispersCards = GetWhispersCardsCount();

        // A hero with both a starting card and exactly one extra card has that extra card counted
        // as a base card, so no card gets the extra-warlord label.
        if (whispersCards == 1 && warlordCards == 1) {
            warlordCards--;
            baseCards++;
        }

        int totalCards = baseCards + secondTurnCards + warlordCards;

        currentMulligan = new List<CardScript>();

        for (int i = 0; i < totalCards; i++) {
            // Once the flag is set, the remaining iterations do nothing and skip the wait, so the
            // loop ends at once.
            if (stopMulliganFlag) {
                continue;
            }
            
            CardScript newCardDrawn = manager.GetMulliganCard(isPlayer);
            // A failed draw is skipped, leaving fewer cards, but positions are still spread over
            // totalCards.
            if (newCardDrawn == null) {
                CustomDebug.Log("Couldn't draw card for mulligan");
                continue;
            }
            
            currentMulligan.Add(newCardDrawn);
            
            // Labels are taken by deal index, so the card at index i gets the range label that
            // GetMulliganOption picks for i.
            SetupCardInMulligan(newCardDrawn, GetMulliganOption(baseCards, warlordCards, secondTurnCards, whispersCards, i));

            MoveCardToMulliganPos(newCardDrawn, i, totalCards);

            // Waiting half the draw time between cards staggers their flight instead of moving
            // them all at once.
            yield return new WaitForSeconds(timeToDraw / 2);
        }

    }

    /// <summary>
    /// A negative hero modifier lowers the base count (startingHand 4, modifier -1 gives 3); a
    /// positive one is handled by GetHeroExtraCardsCount instead. The parameter hides the isPlayer
    /// field.
    /// </summary>
    private int GetBaseCardsInHandCount(bool isPlayer) {
        int baseStat = manager.scenarioVariables.startingHand;
        int heroModifier = manager.GetHero(isPlayer).rawCardData.initialHandModifier;

        if (heroModifier < 0) {
            baseStat += heroModifier;
        }

        return baseStat;
    }

    private int GetHeroExtraCardsCount(RawCardScript rawHeroCard) {
        return rawHeroCard.initialHandModifier > 0 ? rawHeroCard.initialHandModifier : 0;
    }

    private int GetSecondExtraCardsCount(bool goesFirst) {
        return goesFirst ? 0 : manager.scenarioVariables.secondExtraCards;
    }

    private int GetWhispersCardsCount() {
        return manager.GetHero(isPlayer).rawCardData.startingCardInHand != null ? 1 : 0;
    }

    /// <summary>
    /// Index ranges are laid out in order: whispers first, then warlord extras, then second-turn
    /// extras, and all later cards are normal. With whispers 1, warlord 0, second turn 1: index 0
    /// is whispersOfChaos, 1 is secondTurn, 2 and up are normal.
    /// </summary>
    private MulliganOptions GetMulliganOption(int baseCards, int warlordCards, int secondTurnCards, int whispersCards, int cardIndex) {
        if (cardIndex < whispersCards) {
            return MulliganOptions.whispersOfChaos;
        }

        if (cardIndex < whispersCards+warlordCards) {
            return MulliganOptions.extraWarlord;
        }

        if (cardIndex < whispersCards + warlordCards + secondTurnCards) {
            return MulliganOptions.secondTurn;
        }

        return MulliganOptions.normal;
    }

    public void SetupMulliganCardsUi () {
        for (int i = 0; i < currentMulligan.Count; i++) {
            currentMulligan[i].SetupMulliganUi();
        }
    }

    /// <summary>
    /// Picks out the cards whose state the mulligan UI or SetMulliganCardsToDiscard set to
    /// discarded, in mulligan order.
    /// </summary>
    private List<CardScript> GetMulliganCardsToDiscard() {
        List<CardScript> cardsToDiscard = new List<CardScript>();
        for (int i = 0; i < currentMulligan.Count; i++) {
            if (currentMulligan[i].cardState == CardStateOptions.inMulliganDiscarded) {
                cardsToDiscard.Add(currentMulligan[i]);
            }
        }

        return cardsToDiscard;
    }

    /// <summary>
    /// Gives the discarded cards as uniqueInGameIDs, the form SetMulliganCardsToDiscard accepts; an
    /// empty array when nothing is marked.
    /// </summary>
    public int[] GetMulliganCardsToDiscardIds() {
        List<CardScript> cardsToDiscard = GetMulliganCardsToDiscard();
        int[] cardsIdsToDiscard = new int[cardsToDiscard.Count];

        for (int i = 0; i < cardsToDiscard.Count; i++) {
            cardsIdsToDiscard[i] = cardsToDiscard[i].uniqueInGameID;
        }

        return cardsIdsToDiscard;
    }

    /// <summary>
    /// Every ID is checked before any card is changed, so a bad list leaves all marks as they were.
    /// Each mulligan card is then set explicitly, so cards missing from the list are unmarked;
    /// duplicate IDs have no extra effect.
    /// </summary>
    public bool SetMulliganCardsToDiscard(int[] mulliganCardsToDiscardId) {
        if (mulliganCardsToDiscardId == null) {
            return false;
        }

        CustomDebug.Log("Set mulligan cards to discard for player " + isPlayer);

        if (!CheckIfMulliganCardsCorrect(mulliganCardsToDiscardId)) {
            CustomDebug.LogError("Incorrect cards to discard in mulligan");
            return false;
        }

        for (int i = 0; i < currentMulligan.Count; i++) {
            bool isDiscarded = mulliganCardsToDiscardId.Contains(currentMulligan[i].uniqueInGameID);
            currentMulligan[i].SetStateAsMulligan(isDiscarded);
        }

        return true;
    }

    /// <summary>
    /// Fails on the first ID that matches no card in currentMulligan; an empty array passes.
    /// </summary>
    private bool CheckIfMulliganCardsCorrect(int[] mulliganCardsToDiscardId) {
        for (int i = 0; i < mulliganCardsToDiscardId.Length; i++) {
            CustomDebug.Log("Looking for card " + mulliganCardsToDiscardId[i]);

            bool cardFound = false;
            for (int j = 0; j < currentMulligan.Count; j++) {
                if (mulliganCardsToDiscardId[i] == currentMulligan[j].uniqueInGameID) {
                    cardFound = true;
                }
            }

            if (!cardFound) {
                CustomDebug.LogError("Unable to find card discarded in mulligan " + mulliganCardsToDiscardId[i]);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Each marked card goes back to the deck before its replacement is drawn, and the replacement
    /// takes the same index and screen slot. The return animation uses the enemy draw time for both
    /// sides.
    /// </summary>
    public IEnumerator FinishMulligan () {
        int cardsToReplace = 0;
        for (int i = 0; i < currentMulligan.Count; i++) {
            if (currentMulligan[i].cardState == CardStateOptions.inMulliganDiscarded) {
                ReplaceMulliganCard(currentMulligan[i]);
                cardsToReplace++;

                CustomDebug.Log("Replacing card " + currentMulligan[i].cardName);

                yield return StartCoroutine(currentMulligan[i].ReturnToDeckAnim(manager.globalVars.timeToDrawEnemyCard));
                
                CardScript newCardDrawn = manager.GetMulliganCard(isPlayer);
                // When no card can be drawn, the slot is left as it was.
                if (newCardDrawn == null) {
                    continue;
                }

                CustomDebug.Log("Replaced with " + newCardDrawn.cardName);

                currentMulligan[i] = newCardDrawn;
                // Replacement cards take the default normal label, not the range label from the
                // first deal.
                SetupCardInMulligan(newCardDrawn);

                MoveCardToMulliganPos(newCardDrawn, i, currentMulligan.Count);
            }
        }

        if (isPlayer) {
            // Only the player side holds here, giving time to view the new cards.
            yield return new WaitForSeconds(timeToDraw*2);
        }
    }

    /// <summary>
    /// Layer 0 undoes layer 20 set in MoveCardToMulliganPos. The parent follows the card's own side
    /// while the deck list follows this hand's side.
    /// </summary>
    private void ReplaceMulliganCard(CardScript cardsToDiscard) {
        if (isPlayer) {
            cardsToDiscard.ChangeLayer(0);
        }
        
        List<CardScript> deckToReturn = manager.GetDeck(isPlayer);
        cardsToDiscard.transform.parent = cardsToDiscard.isPlayer ?  manager.playerDeck.transform : manager.enemyDeck.transform;
        deckToReturn.Add(cardsToDiscard);

        cardsToDiscard.FinishMulliganUi();
    }

    /// <summary>
    /// Walks the mulligan from last to first, so cards are appended in reverse: mulligan [A, B, C]
    /// after existing cards X gives hand [X, C, B, A]. The mulligan list is then replaced by an
    /// empty one.
    /// </summary>
    public IEnumerator CompleteMulliganPhase() {
        for (int i = currentMulligan.Count - 1; i >= 0; i--) {
            if (isPlayer) {
                currentMulligan[i].ChangeLayer(0);
            }
            currentHand.Add(currentMulligan[i]);
            currentMulligan[i].SetStateInHand();
            currentMulligan[i].SetSortingLayer("Hand");
            currentMulligan[i].FinishMulliganUi();
        }

        currentMulligan = new List<CardScript>();

        yield return StartCoroutine(DisplayHand(currentHand));
    }

    /// <summary>
    /// Sorting order falls as the hand fills: with maxCardsInHand 10 and an empty hand it is 11.
    /// </summary>
    private void SetupCardInMulligan(CardScript card, MulliganOptions mulliganOption = MulliganOptions.normal) {
        card.SetMulliganSortingLayer();
        card.SetSortingOrder(manager.scenarioVariables.maxCardsInHand + 1 - currentHand.Count);
        card.transform.parent = transform;
        card.mulliganOption = mulliganOption;
    }

    /// <summary>
    /// Player cards go to layer 20 at mulligan scale in the mulligan layout; enemy cards use the
    /// same squashed offset as enemy hand cards, with the index mirrored (totalCards-1-cardPos) and
    /// a sorting order by position. The move coroutine is started, not awaited, and the card is
    /// marked not discarded right away.
    /// </summary>
    private void MoveCardToMulliganPos (CardScript newCardDrawn, int cardPos, int totalCards) {
        if (isPlayer) {
            newCardDrawn.ChangeLayer(20);
        }

        Vector3 targetPos = SupportMethods.GetCardInMulliganPos(cardPos, totalCards);
        if (!isPlayer) {
            Vector3 newPos = SupportMethods.GetCardInHandPos(totalCards - 1 - cardPos, totalCards);
            
            targetPos = transform.position + new Vector3(newPos.x * 0.6f, 0.2f - newPos.y * 0.4f, newPos.z);

            newCardDrawn.SetSortingOrder(manager.scenarioVariables.maxCardsInHand + 1 - cardPos);
        }

        Vector3 targetScale = isPlayer ? Vector3.one * manager.globalVars.cardMulliganScale : newCardDrawn.GetCardInHandScale();
        
        StartCoroutine(newCardDrawn.DrawCard(targetPos, targetScale, timeToDraw));
        newCardDrawn.SetStateAsMulligan(false);
    }

    /// <summary>
    /// Runs after the card is in currentHand, so the order counts it: with max 10, a third card
    /// gets 10+1-3 = 8, drawing under earlier cards. Enemy cards show their back.
    /// </summary>
    private void SetupCardInHand(CardScript card) {
        card.SetSortingLayer("Hand");
        card.SetSortingOrder(manager.scenarioVariables.maxCardsInHand + 1 - currentHand.Count);
        card.RemoveMinionFrame();

        card.transform.parent = transform;

        CheckEffectsOnNewCard(card);
        card.ShowCardBack(!isPlayer);
    }
    
    /// <summary>
    /// Stored so cards that arrive later get it through CheckEffectsOnNewCard; cards already in
    /// hand that meet the target criteria receive it now.
    /// </summary>
    public void AddHandEffect(HandEffect handEffect) {
        CustomDebug.Log("AddHandEffect from " +  handEffect.cardEffect.enchantingCard.cardName + " id: " + handEffect.cardEffect.enchantingCard.uniqueInGameID + "; activeHandEffects : " + activeEffects.Count + " for player " + isPlayer + " buffeffect " + handEffect.cardEffect.buffType);
        activeEffects.Add(handEffect);
        for (int i = 0; i < currentHand.Count; i++) {
            if (FilterMethods.CheckIfMeetsCriteria(handEffect.cardEffect.enchantingCard, currentHand[i], currentHand[i], handEffect.targetCriteria)) {
                StartCoroutine(currentHand[i].AddEffect(handEffect.cardEffect));
            }
        }
        
    }

    /// <summary>
    /// AlreadyContainsEffect keeps a card from receiving the same effect twice.
    /// </summary>
    private void CheckEffectsOnNewCard(CardScript card) {
        for (int i = 0; i < activeEffects.Count; i++) {
            if (FilterMethods.CheckIfMeetsCriteria(activeEffects[i].cardEffect.enchantingCard, card, card, activeEffects[i].targetCriteria)) {
                if (!card.AlreadyContainsEffect(activeEffects[i].cardEffect)) {
                    StartCoroutine(card.AddEffect(activeEffects[i].cardEffect));
                }
            }
        }
    }

    /// <summary>
    /// Each play whose effects include a limited-use hand effect spends one use; with numberOfUses
    /// 2 the second such play removes it. The loop runs backwards because RemoveHandEffectAt
    /// shortens activeEffects.
    /// </summary>
    public void CardPlayedWithEffects(List<CardEffect> effects) {
        for (int i = activeEffects.Count - 1; i >= 0; i--) {
            if (activeEffects[i].limitedUses) {
                if (effects.Contains(activeEffects[i].cardEffect)) {
                    activeEffects[i].numberOfUses--;
                    if (activeEffects[i].numberOfUses <= 0) {
                        RemoveHandEffectAt(i);
                    }
                }
            }
            
        }
    }

    /// <summary>
    /// Only extrinsic effects whose enchanting card is the removed card are dropped.
    /// </summary>
    public void RemoveFromGameCard(CardScript removedCard) {
        for (int i = activeEffects.Count - 1; i >= 0; i--) {
            if (activeEffects[i].cardEffect.extrinsic) {
                if (activeEffects[i].cardEffect.enchantingCard == removedCard) {
                    RemoveHandEffectAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Any one matching condition marks an effect for removal. The turn-based checks run only when
    /// endOfTurn is true; the extrinsic checks run on every call. Backwards iteration keeps indices
    /// valid across removals.
    /// </summary>
    public void UpdateCardEffects(bool endOfTurn = false) {
        for (int i = activeEffects.Count - 1; i >= 0; i--) {
            bool removeEffect = false;
            CustomDebug.Log("Enchanting card " + activeEffects[i].cardEffect.enchantingCard.cardName + " id: " + activeEffects[i].cardEffect.enchantingCard.uniqueInGameID + " current status: " + activeEffects[i].cardEffect.enchantingCard.cardState);
            

            if (endOfTurn) {
                if (activeEffects[i].cardEffect.untilEndOfTurn) {
                    removeEffect = true;
                    CustomDebug.Log("Remove hand effect due to end of turn, from " + activeEffects[i].cardEffect.enchantingCard.cardName + " id: " + activeEffects[i].cardEffect.enchantingCard.uniqueInGameID);
                }
            }
            
            if (endOfTurn) {
                // Ending a turn that is not the enchanting card's owner's means that owner's turn
                // starts next, so both start-of-turn durations end here alike.
                if (manager.IsPlayerTurn() != activeEffects[i].cardEffect.enchantingCard.isPlayer) {
                    if (activeEffects[i].cardEffect.untilPlayerTurnStart || activeEffects[i].cardEffect.untilFollowingPlayerTurnStart) {
                        removeEffect = true;
                        CustomDebug.Log("Remove hand effect due to untilPlayerTurnStart, from " + activeEffects[i].cardEffect.enchantingCard.cardName + " id: " + activeEffects[i].cardEffect.enchantingCard.uniqueInGameID);
                    }
                }
            }

            // An extrinsic effect lasts only while its enchanting card is in play.
            if (activeEffects[i].cardEffect.extrinsic) {
                if (!activeEffects[i].cardEffect.enchantingCard.IsInPlay()) {
                    removeEffect = true;
                    CustomDebug.Log("Remove hand effect due to enchanting card no longer in play " + activeEffects[i].cardEffect.enchantingCard.cardName + " id: " + activeEffects[i].cardEffect.enchantingCard.uniqueInGameID);
                }
            }

            if (activeEffects[i].cardEffect.extrinsic) {
                if (activeEffects[i].cardEffect.enchantingCard.jammed) {
                    removeEffect = true;
                    CustomDebug.Log("Remove hand effect due to enchanting card is now disenchanted " + activeEffects[i].cardEffect.enchantingCard.cardName + " id: " + activeEffects[i].cardEffect.enchantingCard.uniqueInGameID);
                }
            }
            
            if (activeEffects[i].cardEffect.extrinsic) {
                // A Self effect ends when the enchanting card's owner is no longer this hand's
                // side; an Enemy effect ends when the owner becomes this side.
                if (activeEffects[i].playersAffected == PlayersAffected.Self && activeEffects[i].cardEffect.enchantingCard.isPlayer != isPlayer) {
                    removeEffect = true;
                    CustomDebug.Log("Remove hand effect due to enchanting card changing owner " + activeEffects[i].cardEffect.enchantingCard.cardName + " id: " + activeEffects[i].cardEffect.enchantingCard.uniqueInGameID);
                }
            }

            if (activeEffects[i].cardEffect.extrinsic) {
                if (activeEffects[i].playersAffected == PlayersAffected.Enemy && activeEffects[i].cardEffect.enchantingCard.isPlayer == isPlayer) {
                    removeEffect = true;
                    CustomDebug.Log("Remove hand effect due to enchanting card changing owner " + activeEffects[i].cardEffect.enchantingCard.cardName + " id: " + activeEffects[i].cardEffect.enchantingCard.uniqueInGameID);
                }
            }

            if (removeEffect) {
                RemoveHandEffectAt(i);
            }
        }
    }

    /// <summary>
    /// Drops extrinsic effects whose enchanting card is cardRemoved, stripping them from hand cards
    /// through RemoveHandEffectAt.
    /// </summary>
    public void RemoveEffectsFromCard(CardScript cardRemoved) {
        for (int i = activeEffects.Count - 1; i >= 0; i--) {
            bool removeEffect = false;
            CustomDebug.Log("Enchanting card " + activeEffects[i].cardEffect.enchantingCard.cardName + " id: " + activeEffects[i].cardEffect.enchantingCard.uniqueInGameID + " current status: " + activeEffects[i].cardEffect.enchantingCard.cardState);


            if (activeEffects[i].cardEffect.extrinsic) {
                if (activeEffects[i].cardEffect.enchantingCard == cardRemoved) {
                    removeEffect = true;
                    CustomDebug.Log("Remove hand effect due to enchanting card being the card told to remove");
                }
            }


            if (removeEffect) {
                RemoveHandEffectAt(i);
            }
        }
    }

    /// <summary>
    /// The effect is stripped from cards before RemoveAt, because the index is still used to read
    /// it.
    /// </summary>
    private void RemoveHandEffectAt(int index) {
        //need to remove this effect from any cards it is being currently applied to
        for (int i = 0; i < currentHand.Count; i++) {
            if (currentHand[i].activeEffects.Contains(activeEffects[index].cardEffect)) {
                currentHand[i].RemoveEffect(activeEffects[index].cardEffect);
            }
        }

        activeEffects.RemoveAt(index);
    }

    /// <summary>
    /// Any skipCardDraw effect blocks the draw; if several exist, the last one found is charged.
    /// Uses are spent only when removeEffectAfter is true, so the check can be made without cost.
    /// Example: one use left with removeEffectAfter true removes the effect and still returns
    /// false.
    /// </summary>
    public bool CanDrawTurnStartCard(bool removeEffectAfter = false) {
        int newCardEffectIndex = -1;
        for (int i = 0; i < activeEffects.Count; i++) {
            if (activeEffects[i].cardEffect.buffType == BuffType.skipCardDraw) {
                newCardEffectIndex = i;
            }
        }

        if (newCardEffectIndex >= 0) {
            if (activeEffects[newCardEffectIndex].limitedUses && removeEffectAfter) {
                activeEffects[newCardEffectIndex].numberOfUses--;
                if (activeEffects[newCardEffectIndex].numberOfUses <= 0) {
                    RemoveHandEffectAt(newCardEffectIndex);
                }
            }

            return false;
        }

        return true;
    }

    public int NumCardsInHand() {
        return currentHand.Count;
    }

    public bool IsDoingAnim() {
        return animFlag;
    }

    /// <summary>
    /// Lays out the other cards as if the held card were already gone, leaving no gap for it.
    /// </summary>
    public void StartMovingHandCard(CardScript card) {
        StartCoroutine(DisplayHandMinusCard(currentHand, card));
    }

    public void HandCardReleased() {
        StartCoroutine(DisplayHand(currentHand));
    }

    public void RemoveCardFromHand(CardScript card) {
        RemoveCard(card);
        StartCoroutine(DisplayHand(currentHand));
    }

    /// <summary>
    /// The count text is written only when the label turns on from hidden, so it shows the hand
    /// size at that moment and is not refreshed while visible.
    /// </summary>
    public void ShowHandSize(bool showY) {
        CustomDebug.Log("Calling ShowEnemyHandSize " + showY);

        if (cardsInHandText == null) {
            return;
        }

        if (showY && !cardsInHandText.gameObject.activeSelf) {
            cardsInHandText.gameObject.SetActive(true);
            cardsInHandText.text = I2.Loc.LocalizationManager.GetTermTranslation("Battle/HUD/CardsInHand") + ": " + NumCardsInHand();
        }

        if (!showY) {
            cardsInHandText.gameObject.SetActive(false);
        }
    }

    private void RemoveCard (CardScript card) {
        currentHand.Remove(card);
    }

    /// <summary>
    /// Sorting order falls with index so cards further right draw underneath. Cards waiting to be
    /// played keep their slot index but are not moved. After the positioning time, playable cards
    /// are lit again and lastEmptySlot is reset.
    /// </summary>
    private IEnumerator DisplayHand (List<CardScript> cardList) {
        animFlag = true;

        for (int i = 0; i < cardList.Count; i++) {
            cardList[i].SetColliderInHand(cardList.Count, i);
            cardList[i].SetSortingOrder(manager.scenarioVariables.maxCardsInHand + 1 - i);

            if (cardList[i].cardState != CardStateOptions.waitingToBePlayed) {
                PositionCardInHand(cardList[i], i, cardList.Count, manager.globalVars.timeToPositionCard);
            }
        }
        yield return new WaitForSeconds(manager.globalVars.timeToPositionCard);

        animFlag = false;
        LightPlayableHand();
        lastEmptySlot = -100;
    }

    /// <summary>
    /// Cards waiting to be played or being played are left as they are; the rest are lit by whether
    /// BattleManager allows playing them.
    /// </summary>
    public void LightPlayableHand () {
        for (int i = 0; i < currentHand.Count; i++) {
            if (currentHand[i].cardState != CardStateOptions.waitingToBePlayed && currentHand[i].cardState != CardStateOptions.inHandPlaying) {
                currentHand[i].ActivateCard(manager.CanPlayCard(currentHand[i]));
            }
        }
    }

    public void StopLightPlayableHand() {
        for (int i = 0; i < currentHand.Count; i++) {
            currentHand[i].ActivateCard(false);
        }
    }

    /// <summary>
    /// The enemy hand is narrowed and flipped: x is scaled by 0.6 and y becomes 0.2 - 0.4y, so a
    /// base offset of (1, 0.5, 0) becomes (0.6, 0, 0).
    /// </summary>
    private void PositionCardInHand (CardScript card, int cardIndex, int cardsInHand, float timeToPositionCard) {
        if (card.cardState == CardStateOptions.inHandShowing) {
            card.StopShowingCardInHand();
        }
        Vector3 newPos = SupportMethods.GetCardInHandPos(cardIndex, cardsInHand);

        Vector3 targetPos;
        if (isPlayer) {
            targetPos = transform.position + new Vector3(newPos.x, newPos.y, newPos.z);
        } else {
            targetPos = transform.position + new Vector3(newPos.x * 0.6f, 0.2f - newPos.y * 0.4f, newPos.z);
        }
        
        int targetRotation = SupportMethods.GetCardInHandRotation(cardIndex, cardsInHand, isPlayer);

        card.UpdateMinionInHandPosition(targetPos, targetRotation, timeToPositionCard);
    }

    /// <summary>
    /// Shown cards get packed indices laid out over Count-1 slots, closing the gap left by the held
    /// card.
    /// </summary>
    private IEnumerator DisplayHandMinusCard(List<CardScript> cardList, CardScript cardToExclude) {
        animFlag = true;

        int cardsShown = 0;
        for (int i = 0; i < cardList.Count; i++) {
            if (cardList[i] != cardToExclude && cardList[i].cardState != CardStateOptions.waitingToBePlayed) {
                PositionCardInHand(cardList[i], cardsShown, cardList.Count-1, manager.globalVars.timeToPositionCard);
                cardsShown++;
            }
        }
        yield return new WaitForSeconds(manager.globalVars.timeToPositionCard);

        animFlag = false;
    }

    /// <summary>
    /// Opens a gap at the hovered slot by shifting cards between the held card and that slot.
    /// Example: five cards, held card at 1, slot 3: cards 2 and 3 move to 1 and 2, so slot 3 is
    /// empty; with held card at 3 and slot 1, cards 1 and 2 move to 2 and 3.
    /// </summary>
    public void DisplayHandWithCardSpace(CardScript cardToExclude, Vector2 mousePos) {
        int newSlot = SupportMethods.GetClosestInHandSlot(mousePos, currentHand.Count);
        if (newSlot == lastEmptySlot) {
            return;
        }

        int excludedIdx = currentHand.IndexOf(cardToExclude);
        for (int i = 0; i < currentHand.Count; i++) {
            if (currentHand[i] != cardToExclude && currentHand[i].cardState != CardStateOptions.waitingToBePlayed) {
                int newIdx = i;
                if (i < excludedIdx && i >= newSlot) {
                    newIdx = i + 1;
                } else if (i > excludedIdx && i <= newSlot) {
                    newIdx = i - 1;
                }
                PositionCardInHand(currentHand[i], newIdx, currentHand.Count, manager.globalVars.timeToPositionCard);
            }
        }
    }

    /// <summary>
    /// Remove then Insert puts the card at newIndex in the final order: with five cards, moving
    /// index 1 to 3 leaves it at index 3. The same index or one past the end only lays out the hand
    /// again and returns false.
    /// </summary>
    public bool HandCardMovedToNewIndex(CardScript card, int newIndex) {
        int prevIndex = currentHand.IndexOf(card);

        if (newIndex == prevIndex || newIndex >= currentHand.Count) {
            StartCoroutine(DisplayHand(currentHand));
            return false;
        }

        currentHand.Remove(card);
        currentHand.Insert(newIndex, card);

        StartCoroutine(DisplayHand(currentHand));

        return true;
    }

    public int GetIndexOfCard(CardScript card) {
        return currentHand.IndexOf(card);
    }

    /// <summary>
    /// An index at or past the hand size logs an error and returns null.
    /// </summary>
    public CardScript GetCardInPos(int indexInHand) {
        if (indexInHand < currentHand.Count) {
            return currentHand[indexInHand];
        } else {
            CustomDebug.LogError("Trying to GetCardInPos " + indexInHand + " for player " + isPlayer + " but there are cards in hand " + currentHand.Count);
            return null;
        }

    }

    /// <summary>
    /// Hides hand and mulligan cards; the null check covers a hand that never dealt a mulligan.
    /// </summary>
    public void HideHand () {
        for (int i = 0; i < currentHand.Count; i++) {
            currentHand[i].gameObject.SetActive(false);
        }

        if (currentMulligan != null) {
            for (int i = 0; i < currentMulligan.Count; i++) {
                currentMulligan[i].gameObject.SetActive(false);
            }
        }
        
    }
}
