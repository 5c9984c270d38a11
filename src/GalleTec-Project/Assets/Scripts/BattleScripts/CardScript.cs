/*
 * Runs one card of a battle from deck to hand, onto the board and into the cemetery. It also plays
 * the DOTween animations for each of those steps. cardState is the shared state that every step
 * reads and writes: it decides how touches are handled, which collider size applies, and whether
 * the card may act, be played or take effects. Animation coroutines set animFlag, start tweens
 * whose OnComplete calls FinishedAnim, and poll the cached delay until the flag clears. Card rules
 * are handed to rawCardData.OnTrigger, and later consequences such as effect removal, backlash and
 * death are queued on the BattleManager as BattleAction objects. Stat and trait changes go through
 * activeEffects in AddEffect and RemoveEffect, and UpdateFigures then refreshes the numbers and
 * checks for death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Stat and trait fields used here but not declared here (currentHealth, currentBloodThirst,
/// stunned, summonSickness, cardType, activeEffects and so on) come from the base class
/// EntityScript, because this class is not partial.
/// </summary>
public class CardScript : EntityScript {

	/// <summary>
	/// Resized for each state by SetColliderNotInHand and SetColliderInHand. A zero size in the
	/// deck and the cemetery leaves the card with no touch area. It is disabled outright only for
	/// removedFromGame and by DissolveWholeCard.
	/// </summary>
	public BoxCollider2D cardCollider;
	public int uniqueInGameID;
	/// <summary>
	/// Set on touch down while in play and cleared on touch up. While it is set, Update turns
	/// minionLight on in the selected colour.
	/// </summary>
	bool selectedFlag;
	/// <summary>
	/// While true, Update leaves minionLight alone, so the playable colour set by
	/// DisplayingActiveAbility is not overwritten or switched off.
	/// </summary>
	bool displayingAbilityFlag;
	/// <summary>
	/// Cleared only by AfterDamageAnim, the OnComplete of the damage text scale tween.
	/// ReceiveDamage polls it before fading the damage icon out.
	/// </summary>
	bool damageAnimFlag;
	/// <summary>
	/// Long-press detection: set on touch down in play with the time stored in inPlayClickTime.
	/// Update shows the enlarged card once the press lasts more than 0.3 seconds, then clears it so
	/// this happens once per press.
	/// </summary>
	bool inPlayClickFlag;
	float inPlayClickTime;
	/// <summary>
	/// True only after Update has asked the manager to display the enlarged card, so
	/// StopDisplayingCardDescription hides it exactly once and does nothing on a plain tap.
	/// </summary>
	bool displayingCardFlag;
	/// <summary>
	/// Position and rotation the card had in the fanned hand before ShowCardInHand lifted and
	/// straightened it. StopShowingCardInHand restores both.
	/// </summary>
	Vector3 originalPosInHand;
	Quaternion originalRotInHand;
	/// <summary>
	/// Home slot on the board. AfterAttack, DoPushBack and the push-back tweens all return the unit
	/// here, so it must be updated whenever the unit is moved permanently.
	/// </summary>
	Vector2 originalPosInPlay;
	/// <summary>
	/// Hand size and index from the last SetColliderInHand call. They let StopShowingCardInHand
	/// rebuild the narrow hand collider without asking the manager again.
	/// </summary>
	int lastCardsInHandCount;
	int lastOrderInHandCount;
	/// <summary>
	/// Bump tweens for the health, attack and cost texts. Each is killed and its scale reset before
	/// a new bump, so quick successive changes do not compound the scale.
	/// </summary>
	Tweener healthTween;
	Tweener attackTween;
    Tweener costTween;
    /// <summary>
    /// World-space touch point recorded on every touch down. OnTouchDrag measures drag distance
    /// from it.
    /// </summary>
    Vector2 lastClickPos;
    BattleCardUI cardUI;
    /// <summary>
    /// Shared by board moves and hand layout moves. It is killed before any new move so two
    /// position tweens never pull the card in different directions.
    /// </summary>
    Tweener inPlayMoveTween;
    /// <summary>
    /// Infinite rotation loop on canAttackAnim. ActivateMinion kills it before deciding whether to
    /// start a new one, so repeated calls do not stack spins.
    /// </summary>
    Tweener attackTweener;
    Tweener inHandRotTween;
    Tweener inHandScaleTween;
    /// <summary>
    /// Set when this touch down is the one that lifted the card in hand. The matching touch up then
    /// keeps the card shown instead of dropping it straight back.
    /// </summary>
    bool clickToStartShowingInHand;
    /// <summary>
    /// Serialises ReceiveDamage: while one hit's number animation runs, a second hit waits at the
    /// top of its display phase before showing its own number.
    /// </summary>
    bool wholeDamageAnimFlag;
    /// <summary>
    /// This and the following SpriteRenderer and TextMeshPro properties read straight through to
    /// the BattleCardUI parts. They work only once cardUI has been fetched in Awake or
    /// SetRawCardData.
    /// </summary>
    public SpriteRenderer minionFrame{
		get{
			return cardUI.minionFrame;
		}
	}

    /// <summary>
    /// Spell play effect spawned by DissolveWholeCard. MoveBackToHand and OutFromPlayingAreaAnim
    /// destroy it when a targeted spell is withdrawn.
    /// </summary>
    private GameObject playCardAnim;
    public SpriteRenderer healthFrame
    {
        get
        {
            return cardUI.healthFrame;
        }
    }

    public SpriteRenderer attackFrame
    {
        get
        {
            return cardUI.attackFrame;
        }
    }

    public SpriteRenderer manaIcon
    {
        get
        {
            return cardUI.manaIcon;
        }
    }

    public SpriteRenderer damageIcon
    {
        get
        {
            return cardUI.damageIcon;
        }
    }

    public TextMeshPro damageText
    {
        get
        {
            return cardUI.damageText;
        }
    }

    public SpriteRenderer minionLight
    {
        get
        {
            return cardUI.minionLight;
        }
    }

    public TextMeshPro healText
    {
        get
        {
            return cardUI.healText;
        }
    }

    public TextMeshPro costText
    {
        get
        {
            return cardUI.costText;
        }
    }

    public TextMeshPro descText
    {
        get
        {
            return cardUI.descText;
        }
    }

    public TextMeshPro raceText
    {
        get
        {
            return cardUI.raceText;
        }
    }

    public TextMeshPro healthText
    {
        get
        {
            return cardUI.healthText;
        }
    }

    public TextMeshPro attackText
    {
        get
        {
            return cardUI.attackText;
        }
    }

    public SpriteRenderer cardLight
    {
        get
        {
            return cardUI .cardLight;
        }
    }

    public SpriteRenderer eraIcon
    {
        get
        {
            return cardUI.eraIcon;
        }
    }

    /// <summary>
    /// Copied from the card data by SetBaseCardTraits. It is cleared for non-heroes when the card
    /// is jammed, and switched off and on by the tutorial hide and show methods.
    /// </summary>
    public bool hasActiveAbility {get;private set;}
	/// <summary>
	/// Used only by abilities that need loading. The first use loads (sets true) and the next use
	/// resolves and unloads (sets false). SetBaseCardTraits resets it.
	/// </summary>
	public bool activeAbilityLoaded {get;private set;}
	/// <summary>
	/// Lifecycle state that most methods test before acting. Only this class can set it, through
	/// its public transition methods.
	/// </summary>
	public CardStateOptions cardState{get;private set;}
	public bool showingAsPotentialTargetFlag{get;private set;}
	public bool animFlag{get;private set;}
	/// <summary>
	/// Set by ActivateMinion from owner, turn, state, attack count, stun and sickness.
	/// ActivateTraitsOnSummon forces it true for fast or flank, and Stun forces it false.
	/// </summary>
	public bool canAct{get;private set;}
	/// <summary>
	/// Action eligibility that ignores whose turn it is and the card's state, for example for
	/// planning. One attack is allowed, or two with blood thirst: with bloodthirst, 1 attack made
	/// gives true and 2 give false. Heroes skip the stun and sickness checks here.
	/// </summary>
	public bool mightAct{
		get{
			return 
				(
					attacksThisTurn == 0 || 
					(currentBloodThirst && attacksThisTurn == 1)
				) && 
				(
					cardType == CardTypeOptions.Hero  || 
					(
						cardType == CardTypeOptions.Minion &&
						!stunned &&
						!hasSummonSickness
					)
				) && !currentCantAttack;
		}
	}
	/// <summary>
	/// Written only by ActivateCard, and forced false while the card is being played or waiting to
	/// be played.
	/// </summary>
	public bool canBePlayed{get;private set;}
	public BattleManager manager{get;private set;}
	/// <summary>
	/// Defaults to normal in Awake. With whispersOfChaos, OnTouchUpAsButton does not let the player
	/// toggle this card's mulligan choice.
	/// </summary>
	public MulliganOptions mulliganOption{get;set;}
	public CardScript createdBy{get;set;}

	/// <summary>
	/// One cached 0.1-second wait reused by every animFlag polling loop, so each loop checks about
	/// ten times a second without allocating a new wait object.
	/// </summary>
	WaitForSeconds delay = new WaitForSeconds(0.1f);



	/// <summary>
	/// Resets the input and animation flags, creates activeEffects and fetches cardUI early, so the
	/// pass-through properties work before SetRawCardData runs.
	/// </summary>
	void Awake(){
		showingAsPotentialTargetFlag = false;
		canAct = false;
		canBePlayed = false;
		animFlag = false;
		activeEffects = new List<CardEffect>();
		cardUI = gameObject.GetComponent<BattleCardUI>();
		mulliganOption = MulliganOptions.normal;
	}

	/// <summary>
	/// Stores the manager and the card's static data and hands this card to its BattleCardUI. If
	/// the component is missing it logs an error and returns before the UI is initialised.
	/// </summary>
	public void SetRawCardData(BattleManager mgr, RawCardScript card, CardSprites cardSprites){
		manager = mgr;
		rawCardData = card;
		cardUI = gameObject.GetComponent<BattleCardUI>();
		if(cardUI == null){
			CustomDebug.LogError("Couldn't find BattleCardUI component for card");
			return;
		}
		cardUI.SetRawCardData(this);
	}

	/// <summary>
	/// Sets the UI and owner, then reloads max health and base attack from the card data every
	/// time. With keepStats, current health, attacks made this turn and the jammed flag are kept.
	/// For example, health 3 of a printed 5 stays 3, while max health goes back to 5.
	/// </summary>
	public void CardSetup(BattleManager mgr, CardSprites cardSprites, bool isPlayer, CardArmy mainArmy, Faction faction, bool keepStats = false){
		cardUI.BattleCardSetup(mainArmy, faction, isPlayer);
		manager = mgr;
		this.isPlayer = isPlayer;
		currentMaxHealth = rawCardData.maxHealth;
		currentBaseAttack = rawCardData.attack;
		if(!keepStats){
			currentHealth = currentMaxHealth;
			attacksThisTurn = 0;
            jammed = false;
		}
		// Must run before the drop pod check below, because it copies the dropPod trait from the
		// data into this card.
		SetBaseCardTraits();
		// Only heroes get drop pod health at setup. Minions get it when ActivateTraitsOnSummon
		// runs after landing.
		if(cardType == CardTypeOptions.Hero && currentDropPod){
			currentDropPodHealth = GameStaticData.dropPodMaxHealth;
			StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.dropPod, false));
			UpdateFigures();
		}
	}

	/// <summary>
	/// canAct requires: the owner's turn, the state inPlay, 0 attacks made (or 1 with blood
	/// thirst), not stunned and no summon sickness. The attack ring is then shown only if CanActNow
	/// also passes its manager, UI state and mana checks.
	/// </summary>
	public void ActivateMinion(bool isPlayerTurn){
		canAct =   (isPlayer == isPlayerTurn) &&
					cardState == CardStateOptions.inPlay &&
					(attacksThisTurn == 0 || (currentBloodThirst && attacksThisTurn == 1)) && 
					!stunned && !hasSummonSickness;
		cardUI.canAttackAnim.gameObject.SetActive(CanActNow());
		if(attackTweener != null){
			attackTweener.Kill();
		}
		// The loop uses -1 loops, which is infinite, and Incremental mode, which adds another 360
		// degrees each cycle so the ring spins continuously at a constant linear speed.
		if(cardUI.canAttackAnim.gameObject.activeSelf){
			attackTweener = cardUI.canAttackAnim.transform.DORotate(new Vector3(0,0,360), manager.globalVars.attackAnimRotTime, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
		}
		cardUI.ActivateAbilityAnim(CanUseAbilityNow());
	}

	/// <summary>
	/// Also writes the id into the optional debug text, which is skipped when the UI has no such
	/// field.
	/// </summary>
	public void SetInBattleId(int newUniqueId){
		uniqueInGameID = newUniqueId;
		if(cardUI.inBattleIdText != null){
			cardUI.inBattleIdText.text = uniqueInGameID.ToString();
		}
	}

	public void ShowAbilityIcon(){
		cardUI.abilityIcon.DOFade(1f, 0.2f);
	}

	/// <summary>
	/// Starts the ability animation only when the ability icon object is already active, so cards
	/// with no visible icon never show it.
	/// </summary>
	public void ShowAbilityAnim(){
		if(!cardUI.abilityIcon.gameObject.activeSelf){
			return;
		}
		cardUI.ActivateAbilityAnim(true);
	}

	/// <summary>
	/// Sets the owner side and picks that side's card back sprite from the manager.
	/// </summary>
	public void SetAsPlayer(bool isPlayer, CardSprites cardSprites, CardArmy army, Faction faction){
		this.isPlayer = isPlayer;
		cardUI.cardBack.sprite = manager.GetCardback(isPlayer);
	}

	public bool CanActNow(){
		return CanAttackNow() || CanUseAbilityNow();
	}

	/// <summary>
	/// Checks in order: attack above 0, no cant-attack trait, the manager allows actions for this
	/// side, the card is on the board (idle or attacking), and for the player only, a UI state that
	/// allows attacks. The final answer is canAct. Because &amp;&amp; binds tighter than ||, the
	/// side check reads (player and player actions blocked) or (enemy and enemy actions blocked).
	/// </summary>
	public bool CanAttackNow(){
		if(currentAttack <= 0){
			return false;
		}
		if(currentCantAttack){
			return false;
		}
		if(isPlayer && !manager.allowPlayerActionsFlag || !isPlayer && !manager.allowEnemyActionsFlag){
			return false;
		}
		if(cardState != CardStateOptions.inPlay && cardState != CardStateOptions.inPlayAttacking){
			return false;
		}
		if(isPlayer && manager.GetUIState() != UIstateOptions.normalBattle && manager.GetUIState() != UIstateOptions.minionAttacking){
			return false;
		}
		return canAct;
	}

	/// <summary>
	/// Same gates as CanAttackNow, but attack value is not checked, so a 0-attack unit may still
	/// use its ability. The cost is compared with the owner's unused mana: cost 3 with 2 mana left
	/// returns false. For the player, two extra UI states are accepted: targeting an ability and
	/// choosing an ability target.
	/// </summary>
	public bool CanUseAbilityNow(){
		if(!hasActiveAbility){
			return false;
		}
		if(isPlayer && !manager.allowPlayerActionsFlag || !isPlayer && !manager.allowEnemyActionsFlag){
			return false;
		}
		if(cardState != CardStateOptions.inPlay && cardState != CardStateOptions.inPlayAttacking){
			return false;
		}
		PlayerManager playerMgr = (isPlayer) ? manager.playerManager : manager.enemyManager;
		if(currentAbilityCost > playerMgr.GetUnusedMana()){
			return false;
		}
		if(isPlayer && 	manager.GetUIState() != UIstateOptions.normalBattle && 
						manager.GetUIState() != UIstateOptions.targetedActiveAbility &&
						manager.GetUIState() != UIstateOptions.minionAttacking &&
						manager.GetUIState() != UIstateOptions.choosingAbilityTarget){
			return false;
		}
		return canAct;
	}

	/// <summary>
	/// Called at the start of either side's turn, with playerTurn telling whose turn begins. Summon
	/// sickness and the attack count are reset for every card first, so ActivateMinion computes
	/// canAct for the new turn. A drop pod falls away only at the start of its owner's turn.
	/// </summary>
	public void OnTurnStart(bool playerTurn){
		summonSickness = SummonSickness.noSickness;
		cardUI.StopSummonSicknessAnim();
		attacksThisTurn = 0;

        if (currentDropPod && IsInPlay() && playerTurn == isPlayer)
        {
            RemoveDropPod();
        }
		ActivateMinion(playerTurn);

		//Debuffs
		if(stunned && waitToMissStunnedTurn == false){
			stunned = false;
			StartCoroutine(cardUI.RemoveStatusAnim(DefinedTrait.stunned, 0));
		}
		if(stunned && waitToMissStunnedTurn && playerTurn == isPlayer){
			waitToMissStunnedTurn = false;
		}

        //Until Next Turn Start effects
        for (int i=0; i < activeEffects.Count; i++)
        {
            if ((activeEffects[i].untilPlayerTurnStart &&
                activeEffects[i].enchantingCard != null &&
                playerTurn == activeEffects[i].enchantingCard.isPlayer) ||
                (activeEffects[i].enchantingCard == null && playerTurn == isPlayer))
            {
                SendRemoveEffect(activeEffects[i], manager.globalVars.instantPriority);
            }
            // An effect lasting until the following turn start is turned into an end-of-turn
            // effect here, so OnTurnEnd queues its removal at the end of the turn that just began.
            if ((activeEffects[i].untilFollowingPlayerTurnStart &&
                activeEffects[i].enchantingCard != null &&
                playerTurn == activeEffects[i].enchantingCard.isPlayer) ||
                (activeEffects[i].enchantingCard == null && playerTurn == isPlayer))
            {
                activeEffects[i].untilFollowingPlayerTurnStart = false;
                activeEffects[i].untilEndOfTurn = true;
            }
        }

		//Growth
		if(currentGrowth && playerTurn == isPlayer){
			TriggerGrowth();
		}

		// TurnStart fires for every card on every turn start. TurnStartPlayer and Relentless fire
		// only when the starting turn belongs to this card's owner.
		rawCardData.OnTrigger(AbilityTrigger.TurnStart, manager, this, this);
		if(playerTurn == isPlayer){
			rawCardData.OnTrigger(AbilityTrigger.TurnStartPlayer, manager, this, this);
			rawCardData.OnTrigger(AbilityTrigger.Relentless, manager, this, this);
		}
	}

    /// <summary>
    /// Queues a removeEffect action on the manager instead of calling RemoveEffect, so removal
    /// happens in order with other queued actions according to priority.
    /// </summary>
    private void SendRemoveEffect(CardEffect cardEffect, int priority)
    {
        BattleAction newAction = new BattleAction();
        newAction.actionType = BattleActionType.removeEffect;
        newAction.targetCard = this;
        newAction.cardEffect = cardEffect;
        manager.AddAutoActionToQueue(newAction, priority);
    }

	/// <summary>
	/// A second turn-start hook that fires only the TurnStarted trigger and changes no state here.
	/// </summary>
	public void OnTurnStarted(bool playerTurn){
		rawCardData.OnTrigger(AbilityTrigger.TurnStarted, manager, this, this);
	}

	/// <summary>
	/// The back shadow is optional, so it is toggled only when the UI has one.
	/// </summary>
	public void ShowCardBack(bool showY){
		cardUI.cardBack.gameObject.SetActive(showY);
		if(cardUI.cardBackShadow != null){
			cardUI.cardBackShadow.gameObject.SetActive(showY);
		}
		
	}

	/// <summary>
	/// Fires the card's Growth ability, then clears the base growth flag so the effect is not
	/// repeated on later turns.
	/// </summary>
	void TriggerGrowth(){
		CustomDebug.Log("TriggerGrowth for " + cardName);
		rawCardData.OnTrigger(AbilityTrigger.Growth, manager, this, this);
		RemoveTrait(DefinedTrait.growth);
	}	

	/// <summary>
	/// Waits 0.4 seconds, plays the growth sound and spawns the player or enemy variant. It waits
	/// another 0.8 seconds only if an effect was actually spawned (PlayTriggerAnim returns false
	/// for a null prefab or when particles are disabled), then refreshes the trait icons.
	/// </summary>
	public IEnumerator PlayGrowthAnim(){
		CustomDebug.Log("PlayGrowthAnim " + cardName + ", " + (manager.battleAnims.growthAnim != null));
		yield return new WaitForSeconds(0.4f);
		manager.PlaySound(BattleSounds.ActivateGrowth);
		bool growthAnim = false;
		if(isPlayer){
			growthAnim = PlayTriggerAnim(manager.battleAnims.growthAnim);
		}
		else{
			growthAnim = PlayTriggerAnim(manager.battleAnims.growthEnemyAnim);
		}
		if(growthAnim){			
			yield return new WaitForSeconds(0.8f);
		}
		UpdateTraitIcons();
	}

	/// <summary>
	/// Marks the card as playable or not and updates its highlight. Activating a card that is not
	/// in hand only logs an error, except that a non-hero still marked as kept in the mulligan is
	/// moved back to inHand. Cards being played or waiting to be played are never playable.
	/// </summary>
	public void ActivateCard(bool activateY){
		if(activateY && !IsInHand()){
			CustomDebug.LogError("Trying to activate card that is not in hand " + cardName + ", state: " + cardState);
			if(cardState == CardStateOptions.inMulliganSelected && cardType != CardTypeOptions.Hero){
				cardState = CardStateOptions.inHand;
			}
		}
		canBePlayed = activateY;
        if (cardState == CardStateOptions.inHandPlaying || cardState == CardStateOptions.waitingToBePlayed)
        {
            canBePlayed = false;
        }
		// Only the player's own playable cards get the light and the perfection hint. Every other
		// case hides the light and stops any perfection display.
		if(isPlayer && canBePlayed){
			cardLight.color = manager.cardSprites.cardPlayableColor;
			cardLight.gameObject.SetActive(true);
			if(CanPlayWithPerfectionNow()){
				cardUI.ShowPerfection();
			}
			else if(showPerfection){
				cardUI.StopShowingPerfection();
			}
		}
		else{
			cardLight.gameObject.SetActive(false);
			if(showPerfection){
				cardUI.StopShowingPerfection();
			}
		}
	}

	/// <summary>
	/// Perfection needs mana left to equal the current cost exactly: cost 4 with 4 mana left
	/// returns true, and with 5 left returns false. The player also needs their turn with actions
	/// allowed, while an enemy card only needs it not to be the player's turn. A jammed card never
	/// qualifies.
	/// </summary>
	public bool CanPlayWithPerfectionNow(){
		bool turnCorrect = 	(isPlayer && manager.IsPlayerTurn() && manager.allowPlayerActionsFlag) || 
							(!isPlayer && !manager.IsPlayerTurn());
		return turnCorrect && !jammed && rawCardData.HasPerfection() && BoardAnalysis.GetManaLeft(manager, isPlayer) == currentCost;
	}	

	/// <summary>
	/// Puts the hero straight onto the board at pos with no animation and records pos as its home
	/// slot for attack returns.
	/// </summary>
	public void SetAsHero(Vector2 pos, Vector3 newScale){
		cardState = CardStateOptions.inPlay;
		cardUI.SetObjectVisibility(cardState);
		transform.position = pos;
		transform.localScale = newScale;
		originalPosInPlay = pos;
		SetUnitInPlayLayer();
	}

	/// <summary>
	/// Player units draw at order 10 and enemy units at 0 within the Elements layer, so where they
	/// overlap the player's unit is on top.
	/// </summary>
	public void SetUnitInPlayLayer(){
		SetColliderNotInHand();
		cardUI.SetSortingLayer("Elements");
		cardUI.SetSortingOrder(isPlayer ? 10 : 0);
	}

	/// <summary>
	/// Sorting order is indexInDeck + 11: index 0 gets 11 and index 3 gets 14, so higher indices
	/// draw above lower ones and every deck card sits above order 10.
	/// </summary>
	public void SetAsDeck(int indexInDeck){
		SetupInDeck();
		cardUI.SetSortingLayer("Background");
		cardUI.SetSortingOrder(indexInDeck + 11);
	}

	/// <summary>
	/// Resets the card to its parent's origin with the side's deck rotation and scale. The inDeck
	/// state gives it a zero-size collider.
	/// </summary>
	public void SetupInDeck(){
		cardState = CardStateOptions.inDeck;
		cardUI.SetObjectVisibility(cardState);
		float newScale = isPlayer ? manager.globalVars.deckPlayerScale : manager.globalVars.deckEnemyScale;
		Vector3 newRotation = isPlayer ? manager.globalVars.deckPlayerRotation : manager.globalVars.deckEnemyRotation;
		transform.localPosition = Vector3.zero;
		transform.rotation = Quaternion.Euler(newRotation);
		transform.localScale = Vector3.one * newScale;
		SetColliderNotInHand();
	}

	/// <summary>
	/// Picks the collider for every state except the fanned hand. Deck and cemetery get zero size,
	/// both mulligan states use the mulligan size, a shown hand card gets the full hand size, and
	/// removal from the game disables the collider. Every other state, including inHand,
	/// inHandMoving and in play, uses the board size.
	/// </summary>
	public void SetColliderNotInHand(){
		switch(cardState){
		case CardStateOptions.inDeck:
			cardCollider.size = Vector2.zero;
			break;
		case CardStateOptions.inMulliganDiscarded:
			cardCollider.size = manager.globalVars.mulliganColliderSize;
			cardCollider.offset = manager.globalVars.enemyColliderTotalCenter;
			break;
		case CardStateOptions.inMulliganSelected:
			cardCollider.size = manager.globalVars.mulliganColliderSize;
			cardCollider.offset = manager.globalVars.enemyColliderTotalCenter;
			break;
		case CardStateOptions.inCemetery:
			cardCollider.size = Vector2.zero;
			break;
		case CardStateOptions.inHandShowing:
			cardCollider.size = manager.globalVars.inHandColliderTotalSize;
			cardCollider.offset = manager.globalVars.inHandColliderTotalCenter;
			break;
		case CardStateOptions.removedFromGame:
			cardCollider.enabled = false;
			break;
		default:
			cardCollider.size = manager.globalVars.inPlayColliderSize;
			cardCollider.offset = manager.globalVars.inPlayColliderCenter;
			break;
		}
	}

	/// <summary>
	/// Enemy hand cards use one fixed collider. For a player hand of 6 to 10 cards, every card but
	/// the first gets a narrower collider with a shifted centre from globalVars, sized for the
	/// overlapping fan. Smaller hands and card 0 use the full width. Height and vertical centre are
	/// always the full hand values.
	/// </summary>
	public void SetColliderInHand(int handSize, int cardOrderInHand){
		if(isPlayer == false){
			cardCollider.size = manager.globalVars.enemyColliderTotalSize;
			cardCollider.offset = manager.globalVars.enemyColliderTotalCenter;
			return;
		}
		lastCardsInHandCount = handSize;
		lastOrderInHandCount = cardOrderInHand;
		// Card 0 is always full size
		float newXsize = 0f;
		float newXoffset = 0f;
		switch(handSize){
		case 6:
		newXsize = manager.globalVars.hand6cardsColliderXsize;
		newXoffset = manager.globalVars.hand6cardsColliderXOffset;
		break;
		case 7:
		newXsize = manager.globalVars.hand7cardsColliderXsize;
		newXoffset = manager.globalVars.hand7cardsColliderXOffset;
		break;
		case 8:
		newXsize = manager.globalVars.hand8cardsColliderXsize;
		newXoffset = manager.globalVars.hand8cardsColliderXOffset;
		break;
		case 9:
		newXsize = manager.globalVars.hand9cardsColliderXsize;
		newXoffset = manager.globalVars.hand9cardsColliderXOffset;
		break;
		case 10:
		newXsize = manager.globalVars.hand10cardsColliderXsize;
		newXoffset = manager.globalVars.hand10cardsColliderXOffset;
		break;
		default:
		newXsize = manager.globalVars.inHandColliderTotalSize.x;
		newXoffset = manager.globalVars.inHandColliderTotalCenter.x;
		break;
		}
		if(cardOrderInHand == 0){
			newXsize = manager.globalVars.inHandColliderTotalSize.x;
			newXoffset = manager.globalVars.inHandColliderTotalCenter.x;
		}
		cardCollider.size = new Vector2(newXsize, manager.globalVars.inHandColliderTotalSize.y);
		cardCollider.offset = new Vector2(newXoffset, manager.globalVars.inHandColliderTotalCenter.y);
	}

	/// <summary>
	/// Moves a board unit, tweened or instantly. Any earlier move is killed first. With
	/// setAsPermanent false the home slot is left unchanged, so later returns from attacks and
	/// push-backs go to the previous slot.
	/// </summary>
	public void UpdateMinionInPlayPosition(Vector2 pos, float reassembleTime, bool doAnim, bool setAsPermanent = true){
		if(gameObject == null || transform == null){
			CustomDebug.LogError("Can't update minion position because object is missing " + cardName);
			return;
		}
		if(inPlayMoveTween != null){
			inPlayMoveTween.Kill();
		}
		if(doAnim){
			inPlayMoveTween = transform.DOMove(pos, reassembleTime, false);
		}
		else{
			transform.position = pos;
		}
		if(setAsPermanent){
			originalPosInPlay = pos;
			transform.rotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Re-lays out a card in the fan. The rotation, scale and move tweens are each killed before
	/// restarting, so overlapping re-layouts do not fight. It reuses inPlayMoveTween, so it also
	/// cancels any board move.
	/// </summary>
	public void UpdateMinionInHandPosition(Vector3 targetPos, int targetRot, float timeToPositionCard	){
		if(inHandRotTween != null){
			inHandRotTween.Kill();
		}
		inHandRotTween = transform.DORotate(new Vector3(0,0,targetRot), timeToPositionCard, RotateMode.Fast);
		if(inHandScaleTween != null){
			inHandScaleTween.Kill();
		}
		inHandScaleTween = transform.DOScale(GetCardInHandScale(), timeToPositionCard);
		if(inPlayMoveTween != null){
			inPlayMoveTween.Kill();
		}
		inPlayMoveTween = transform.DOMove(targetPos, timeToPositionCard, false);
	}

	//Animations

	public IEnumerator DrawCard(Vector3 pos, Vector3 newScale, float timeToDraw){
		// Draws only from the inDeck state and ignores other states with an error. The state is
		// set to inHand before the flip, so the visibility switch halfway through the flip shows
		// the card face for the hand.
		if(cardState != CardStateOptions.inDeck){
			CustomDebug.LogError("Trying to draw card " + cardName + " but it is already in " + cardState);
			yield break;
		}
		if(isPlayer){
			manager.PlaySound(BattleSounds.DrawCard);
		}
		SetStateInHand();

		if(isPlayer){
			TurnCardAround(timeToDraw, 0);
		}
		else{
			cardUI.SetObjectVisibility(cardState);
		}
		// Only the move tween's OnComplete clears animFlag. The scale uses the same duration, so
		// both end together, and enemy cards are also rotated upright over that time.
		animFlag = true;
		transform.DOScale(newScale, timeToDraw).SetEase(Ease.OutQuart);
		if(!isPlayer){
			transform.DORotate(V3.Zero, timeToDraw, RotateMode.Fast);
		}
		transform.DOMove(pos, timeToDraw, false).SetEase(Ease.OutQuart).OnComplete(FinishedAnim);
		while(animFlag){
			yield return delay;
		}
	}

	/// <summary>
	/// Flips the card in two quarter-time halves: rotate to 90 degrees on Y (edge-on), swap visible
	/// parts for the current state, then rotate back to zero. With timeToDraw 0.8, each half takes
	/// 0.2 seconds after the given delay.
	/// </summary>
	public void TurnCardAround(float timeToDraw, float delay){
		transform.DORotate(new Vector3(0,90,0), timeToDraw/4, RotateMode.Fast).SetEase(Ease.Linear).SetDelay(delay).OnComplete(()=>{
			FinishCardDrawRotation(timeToDraw, delay);
		});
	}

	void FinishCardDrawRotation(float timeToDraw, float delay){
		cardUI.SetObjectVisibility(cardState);
		transform.DORotate(V3.Zero, timeToDraw/4, RotateMode.Fast).SetEase(Ease.Linear);
	}

	public void ShowMiniDescription(bool showY){
        cardUI.SetupMiniDesc(showY);
	}

	/// <summary>
	/// Returns a card to its deck. The state is set to inDeck first so the flip shows the back. It
	/// tweens to the deck position, scale and rotation, then moves the card to the Background layer
	/// and deactivates the object.
	/// </summary>
	public IEnumerator ReturnToDeckAnim(float timeToMove){
		if(cardState == CardStateOptions.inDeck){
			CustomDebug.LogError("Trying to return to deck, but it's already there " + cardName);
			yield break;
		}
		cardState = CardStateOptions.inDeck;
		if(isPlayer){
			TurnCardAround(timeToMove, 0f);
		}
		else{
			cardUI.SetObjectVisibility(cardState);
		}
		animFlag = true;
		Vector3 deckPos = manager.GetDeckManager(isPlayer).transform.position;
		float scaleFactor = isPlayer ? manager.globalVars.deckPlayerScale : manager.globalVars.deckEnemyScale;
		Vector3 rotation = isPlayer ? manager.globalVars.deckPlayerRotation : manager.globalVars.deckEnemyRotation;
		transform.DOScale(scaleFactor, timeToMove).SetEase(Ease.OutQuart);
		transform.DORotate(rotation, timeToMove, RotateMode.Fast).SetEase(Ease.OutQuart);
		transform.DOMove(deckPos, timeToMove, false).SetEase(Ease.OutQuart).OnComplete(FinishedAnim);
		while(animFlag){
			yield return delay;
		}
		SetSortingLayer("Background");
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Puts a newly created card at sorting order 21 in the Hand layer. The scale tween's
	/// OnComplete ends the wait, and only then is the card given the ordinary inHand state.
	/// </summary>
	public IEnumerator CreateCardInGame(Vector3 newScale, Vector3 newPosition, Vector3 newRotation, float timeToDraw){
		cardState = CardStateOptions.inHandJustCreated;
		cardUI.SetSortingLayer("Hand");
		cardUI.SetObjectVisibility(cardState);
		cardUI.SetSortingOrder(21);
		animFlag = true;
		transform.DOMove(newPosition, timeToDraw, false).SetEase(Ease.OutQuart);
		transform.DORotate(newRotation, timeToDraw, RotateMode.Fast).SetEase(Ease.OutQuart);
		transform.DOScale(newScale, timeToDraw).SetEase(Ease.OutQuart).OnComplete(FinishedAnim);
		while(animFlag){
			yield return delay;
		}
        SetStateInHand();
    }

    /// <summary>
    /// Toggles between kept and discarded mulligan states and resizes the collider to the mulligan
    /// size.
    /// </summary>
    public void SetStateAsMulligan(bool toBeDiscarded){
		cardState = toBeDiscarded ? CardStateOptions.inMulliganDiscarded : CardStateOptions.inMulliganSelected;
		SetColliderNotInHand();
	}

	public void SetupMulliganUi(){
		if(isPlayer){
            cardUI.SetupMulliganButton();
		}
	}

	public void FinishMulliganUi(){
        cardUI.FinishMulligan();
	}

	/// <summary>
	/// Heroes can never be put in hand and are refused with an error. For others, the card size and
	/// created-by label are refreshed for the new state.
	/// </summary>
	public void SetStateInHand(){
		if(cardType == CardTypeOptions.Hero){
			CustomDebug.LogError("Trying to put hero in hand! Ignoring");
			return;
		}
		cardState = CardStateOptions.inHand;
		cardUI.UpdateCardSize();
		cardUI.DisplayCreatedByText(cardState);
	}

	/// <summary>
	/// GetComponentsInChildren with true includes inactive children, so hidden parts also get the
	/// new layer.
	/// </summary>
	public void ChangeLayer(int newLayer){
		foreach (Transform trans in gameObject.GetComponentsInChildren<Transform>(true)){
	        trans.gameObject.layer = newLayer;
	    }
	}

	/// <summary>
	/// Turns a board unit back into a card in the HandMoving layer at order 22. It waits the
	/// 0.3-second dissolve plus 0.1 seconds, then polls animFlag (the 0.2-second scale tween clears
	/// it) before setting the inHand state.
	/// </summary>
	public IEnumerator TransformUnitInPlayToCard(){
		cardState = CardStateOptions.inHandJustCreated;
		cardUI.SetSortingLayer("HandMoving");
		cardUI.SetObjectVisibility(cardState);
		cardUI.SetSortingOrder(22);
		cardUI.StopSummonSicknessAnim();
		transform.DOScale(transform.localScale * 1.1f, 0.2f).SetEase(Ease.OutQuart).OnComplete(FinishedAnim);
		float timeToDissolve = 0.3f;
		DissolveMinionCard(timeToDissolve, false);
		StopAnimsInPlay();
		yield return new WaitForSeconds(timeToDissolve + 0.1f);
		while(animFlag){
			yield return delay;
		}
		SetStateInHand();
	}

	/// <summary>
	/// The OnComplete target that ends every animFlag polling loop. The flag is shared, so
	/// whichever tween calls this first releases every coroutine waiting on it.
	/// </summary>
	public void FinishedAnim(){
		animFlag = false;
	}

	/// <summary>
	/// Shows the enemy's played card. Minions are raised to the centre, then dissolved onto the
	/// board. Spells drop 3 units, flip and move to a fixed world point at 1.4 times scale, then
	/// show their description and created-by label for 1.6 seconds.
	/// </summary>
	public IEnumerator PlayEnemyCard(){
		cardState = CardStateOptions.inHandPlaying;
		float stepTime = 0.6f;
		if(cardType == CardTypeOptions.Minion){
			yield return StartCoroutine(ShowCardInCenter(stepTime));
			MoveIntoFieldFromHand();
			yield return new WaitForSeconds(stepTime);
		}
		else{
			transform.DOMove((Vector2)transform.position - 3f * Vector2.up, 0.15f, false).SetEase(Ease.OutSine);
			transform.DORotate(V3.Zero, 0.1f, RotateMode.Fast);
			yield return new WaitForSeconds(0.2f);
			TurnCardAround(0.35f, 0);
			transform.DOMove(new Vector3(-6.6f, 0.8f, 0f), 0.35f, false).SetEase(Ease.OutSine);
			transform.DOScale(Vector3.one * 1.4f, 0.35f).SetEase(Ease.OutSine);
			yield return new WaitForSeconds(0.4f);
			cardUI.ShowDescription(false, true);
			cardUI.DisplayCreatedByText(cardState);
			cardUI.cardLight.gameObject.SetActive(false);
			yield return new WaitForSeconds(1.6f);
			cardUI.createdByText.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Raises the card 4 units toward the centre (up for the player, down for the enemy) while
	/// scaling to the moving size. Enemy cards first flip over stepTime and only then start moving,
	/// after a stepTime delay.
	/// </summary>
	public IEnumerator ShowCardInCenter(float stepTime){
		cardState = CardStateOptions.inHandMoving;
		cardUI.SetSortingLayer("HandMoving");
		transform.DOScale(GetCardInHandMovingScale(), stepTime).SetEase(Ease.OutQuart);
		Vector2 targetPos = (isPlayer) ? (Vector2)transform.position + 4f * Vector2.up : (Vector2)transform.position - 4f * Vector2.up;

		animFlag = true;
		if(isPlayer == false){
			TurnCardAround(stepTime, stepTime);
			transform.DOMove(targetPos, manager.globalVars.timeToScaleIntoMoving, false).SetEase(Ease.OutQuad).SetDelay(stepTime).OnComplete(FinishedAnim);
		}
		else{
			transform.DORotate(V3.Zero, stepTime/2f, RotateMode.Fast);
			transform.DOMove(targetPos, stepTime, false).SetEase(Ease.OutQuad).OnComplete(FinishedAnim);
		}
		while(animFlag){
			yield return delay;
		}
	}

	/// <summary>
	/// Plays the full dissolve with the configured minion dissolve time, waits for it, then hands
	/// the card to the cemetery.
	/// </summary>
	public IEnumerator SendToCemetery(){
		StopAnimsInPlay();
		object[] parms = new object[] {manager.globalVars.timeToDissolveMinionCard, true};
		yield return StartCoroutine(DissolveWholeCard(parms));
		GoToCemetery();
	}

    public IEnumerator DestroyCard()
    {
        yield return cardUI.DestroyCard();
        GoToCemetery();
    }

	void StopAnimsInPlay(){
        cardUI.StopAnimsInPlay();
	}

	/// <summary>
	/// Accepted only while the manager is in the mulligan UI state. Each call swaps the kept and
	/// discarded states and updates the mark, and any other state only logs a warning.
	/// </summary>
	public void ClickMulliganSelected(){
        if (manager.GetUIState() != UIstateOptions.mulligan)
        {
            CustomDebug.Log("No longer choosing mulligan");
            return;
        }
        if (cardState == CardStateOptions.inMulliganDiscarded){
			cardState = CardStateOptions.inMulliganSelected;
            cardUI.SetAsMulliganSelected(false);
            CustomDebug.Log(cardName + " is set to be kept");
		}
		else if(cardState == CardStateOptions.inMulliganSelected){
			cardState = CardStateOptions.inMulliganDiscarded;
            cardUI.SetAsMulliganSelected(true);
            CustomDebug.Log(cardName + " is now set to be discarded");
		}
		else{
			CustomDebug.LogWarning("ClickMulliganSelected for " + cardName + ", but cardState = " + cardState);
		}
	}

	/// <summary>
	/// A touch leaving the card cancels any pending long-press and hides the enlarged view. A
	/// lifted player hand card is put back.
	/// </summary>
	void OnTouchExit(Vector2 originalTouchPosition){
		inPlayClickFlag = false;
        StopDisplayingCardDescription();
		if(isPlayer && cardState == CardStateOptions.inHandShowing){
			StopShowingCardInHand();
		}
	}

	/// <summary>
	/// On a player hand card that the manager allows, the card is lifted and the flag is set so the
	/// following touch up keeps it shown. Touching an enemy hand card hides the deck size display.
	/// On the board it starts long-press timing. The touch point is recorded for every state.
	/// </summary>
	void OnTouchDown(Vector2 originalTouchPosition){
		switch(cardState){
		case CardStateOptions.inHand:
			if(isPlayer && manager.CanDisplayHandCard(this)){
				ShowCardInHand();
				clickToStartShowingInHand = true;
			}
			if(!isPlayer){
				manager.ShowDeckSize(false);
			}
			break;
		case CardStateOptions.inHandShowing:
			break;
		case CardStateOptions.inPlay:
			inPlayClickFlag = true;
			inPlayClickTime = Time.time;
			selectedFlag = true;
			displayingCardFlag = false;
			break;
		case CardStateOptions.inPlayAttacking:
			//does nothing
			break;
		case CardStateOptions.inMulliganSelected:
			//does nothing
			break;
		case CardStateOptions.inMulliganDiscarded:
			//does nothing
			break;
		case CardStateOptions.inPlayTransforming:
			//does nothing
			break;
		default:
			CustomDebug.LogWarning("OnTouchDown on " + cardName + " in unrecognized cardState " + cardState);
			break;
		}
		lastClickPos = Camera.main.ScreenToWorldPoint(originalTouchPosition);
	}

	/// <summary>
	/// Tapping a player board unit with an active ability during battle opens that ability. The
	/// clickToStartShowingInHand reset at the end means only a later tap on a lifted card puts it
	/// back.
	/// </summary>
	void OnTouchUpAsButton(Vector2 originalTouchPosition){
		switch(cardState){
		case CardStateOptions.inPlay:
		case CardStateOptions.inPlayAttacking:
			if(isPlayer && hasActiveAbility && manager.IsDuringBattle()){
				manager.DisplayActiveAbility(this);
			}
			break;
		case CardStateOptions.inHandShowing:
			if(!clickToStartShowingInHand){
				StopShowingCardInHand();
			}
			break;
		case CardStateOptions.inMulliganSelected:
		case CardStateOptions.inMulliganDiscarded:
			CustomDebug.Log("Choosing mulligan for " + cardName + " while manager in state " + manager.GetUIState());
			if(isPlayer && mulliganOption != MulliganOptions.whispersOfChaos){
				ClickMulliganSelected();
			}
			break;
		}
		clickToStartShowingInHand = false;
	}



	/// <summary>
	/// 0.2 is a squared distance, so the drag must pass about 0.45 world units. Both checks run, so
	/// a drag can start an attack from the board or pull a lifted card out of the hand, depending
	/// on state and what the manager allows.
	/// </summary>
	void OnTouchDrag(Vector2 originalTouchPosition){
		Vector2 pos = Camera.main.ScreenToWorldPoint(originalTouchPosition);
		Vector2 diff = pos - lastClickPos;

		if(diff.sqrMagnitude > 0.2f && CanAttackNow() && isPlayer && manager.CanAttackCard(this) && manager.WaitingForBlockingAction(true) == false){
			SetupAttack(true, true);
		}
		if(manager.CanMoveHandCard(this) && cardState == CardStateOptions.inHandShowing){
			if(diff.sqrMagnitude > 0.2f){
				StartMovingFromHand(pos);
			}
		}
	}

	void OnTouchUp(Vector2 originalTouchPosition){
		inPlayClickFlag = false;
		selectedFlag = false;
		StopDisplayingCardDescription();
	}

	/// <summary>
	/// Lifts the card straight up to a height above the hand: hand y + shownHeight + extraAdj *
	/// aspectAdjustNorm. For example, -4 + 2 + 0.5 * 1 gives -1.5. The old position and rotation
	/// are saved for StopShowingCardInHand, and the collider switches to the full hand size.
	/// </summary>
	void ShowCardInHand(){
		manager.DisplayCardInHand(this);
		cardState = CardStateOptions.inHandShowing;
		manager.PlaySound(BattleSounds.SelectCard);
		originalPosInHand = transform.position;
		float newY = manager.GetPlayerHand(isPlayer).transform.position.y + manager.globalVars.cardInHandShownHeight +
			manager.globalVars.cardInHandShownExtraHeightAdj * GameStaticData.aspectAdjustNorm;
		transform.position = new Vector3(transform.position.x, newY, transform.position.z);
		originalRotInHand = transform.rotation;
		transform.rotation = Quaternion.Euler(Vector3.zero);
		transform.localScale = Vector3.one * manager.DeviceVariables().cardInHandShownScale;
		cardUI.SetSortingLayer("HandMoving");
		SetColliderNotInHand();
		manager.DisplayCardTraits(this, transform.position);
        cardUI.ShowDescription(true, false);
        cardUI.UpdateCardSize();
        cardUI.DisplayCreatedByText(cardState);
    }

	/// <summary>
	/// Flashes the enemy card's light for half a second.
	/// </summary>
	public IEnumerator ShowEnemyCardInHand(){
		cardUI.cardLight.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		cardUI.cardLight.gameObject.SetActive(false);
	}

	/// <summary>
	/// Enemy hand cards are scaled down by enemyUnitsScaleRatio. Both sides grow by 20% of
	/// aspectAdjustNorm: a base of 0.5 with a norm of 0.5 gives a factor of 1.1, so the scale is
	/// 0.55.
	/// </summary>
	public Vector3 GetCardInHandScale(){
		Vector3 baseScale = (isPlayer == true) ? Vector3.one * manager.globalVars.inHandCardScale : 
			Vector3.one * manager.globalVars.inHandCardScale * manager.globalVars.enemyUnitsScaleRatio;
		float sizeAdjust = 1f + GameStaticData.aspectAdjustNorm * 0.2f;
		return baseScale * sizeAdjust;
	}

	public Vector3 GetCardInHandMovingScale(){
		return GetCardInHandScale() * manager.globalVars.cardInHandMovingScale;
	}

	/// <summary>
	/// Reverses ShowCardInHand: restores the position and rotation, sets the normal hand scale and
	/// layer, hides the description and the manager's ability panel, and rebuilds the narrow hand
	/// collider from the remembered hand size and index.
	/// </summary>
	public void StopShowingCardInHand(){
		transform.position = originalPosInHand;
		transform.rotation = originalRotInHand;
		transform.localScale = GetCardInHandScale();
		cardUI.SetSortingLayer("Hand");
		SetStateInHand();
		cardUI.HideDescription();
		manager.cardToDisplayAbilities.gameObject.SetActive(false);
		SetColliderInHand(lastCardsInHandCount, lastOrderInHandCount);
        cardUI.DisplayCreatedByText(cardState);
    }

	/// <summary>
	/// Does nothing unless a long press actually opened the enlarged view.
	/// </summary>
	public void StopDisplayingCardDescription(){
		if(displayingCardFlag){
			displayingCardFlag = false;
			manager.DisplayCard(this, false);
		}
	}

	/// <summary>
	/// Starts dragging a card out of the hand. UpdateCardSize runs on the scale tween's OnComplete,
	/// so the layout matches the final moving size.
	/// </summary>
	void StartMovingFromHand(Vector2 clickPos){
		cardState = CardStateOptions.inHandMoving;
		manager.PlaySound(BattleSounds.MoveCardIntoBattle);
		manager.StartMovingCardInHand(this, clickPos);
		transform.DOScale(GetCardInHandMovingScale(), manager.globalVars.timeToScaleIntoMoving).OnComplete(cardUI.UpdateCardSize);
		cardUI.HideDescription();
		cardUI.DisplayCreatedByText(cardState);
		manager.cardToDisplayAbilities.gameObject.SetActive(false);
	}

	public void ShowManaCostAura(){
		CustomDebug.LogWarning("ShowManaCostAura not implemented");
	}

	public void HighlightIcon(DefinedTrait trait){
		cardUI.HighlightIcon(trait);
	}

	/// <summary>
	/// Clears every effect and enchantment. For unit types it also restores the printed stats, drop
	/// pod health, full opacity and the base traits, and turns off the unit light. The object is
	/// then reactivated, because GoToCemetery calls this for characters.
	/// </summary>
	public void ResetToValuesInHand(){
		activeEffects.Clear();
        if(activeEnchantments != null)
		    activeEnchantments.Clear();
		StopAnimsInPlay();
		if(SupportMethods.IsUnitType(cardType)){
			currentMaxHealth = rawCardData.maxHealth;
			currentBaseAttack = rawCardData.attack;
			currentHealth = currentMaxHealth;
			currentDropPodHealth = GameStaticData.dropPodMaxHealth;
			attacksThisTurn = 0;
			jammed = false;
			stunned = false;
			stealth = false;
			waitToMissStunnedTurn = false;
			SetBaseCardTraits();
			SupportMethods.SetSpriteAlpha(cardImage, 1f);
			SupportMethods.SetSpriteAlpha(minionFrame, 1f);
			minionLight.gameObject.SetActive(false);
			UpdateFigures();
		}
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Copies every trait from the card data onto this card's base flags. It also clears
	/// survivorSpent and the loaded ability state, and rearms any trigger-once ability.
	/// </summary>
	void SetBaseCardTraits(){
		hasActiveAbility = rawCardData.hasActiveAbility;
		activeAbilityLoaded = false;
		covert = rawCardData.covert;
		fast = rawCardData.fast;
		sneak = rawCardData.sneak;
		coward = rawCardData.coward;
		syphon = rawCardData.syphon;
		stealth = rawCardData.stealth;
		cantAttack = rawCardData.cantAttack;
		tainted = rawCardData.tainted;
		frontLine = rawCardData.frontLine;
		unstoppable = rawCardData.unstoppable;
		flying = rawCardData.flying;
		growth = rawCardData.growth;
		bloodThirst = rawCardData.bloodThirst;
		dropPod = rawCardData.dropPod;
		shield = rawCardData.shield;
		unstunnable = rawCardData.unstunnable;
		invulnerable = rawCardData.invulnerable;
		corrupt = rawCardData.corrupt;
		giantKiller = rawCardData.giantKiller;
		cleave = rawCardData.cleave;
		berzerk = rawCardData.berzerk;
		maintenance = rawCardData.maintenance;
		poisonous = rawCardData.poisonous;
		whileInPlay = rawCardData.whileInPlayAnim;
		survivor = rawCardData.survivor;
		survivorSpent = false;
		triggeredAbility = rawCardData.HasTriggerOnceAbility();
		flank = rawCardData.flank;
	}


	/// <summary>
	/// Cancels a play in progress. A minion fades its card parts back in. A targeted spell stops
	/// its name-started dissolve, destroys the play effect and fades back in. The card then returns
	/// to the Hand layer and the inHand state.
	/// </summary>
	public void MoveBackToHand(){
		cardUI.SetSortingLayer("Hand");
		StopAnimsInPlay();
		if(cardState == CardStateOptions.inHandPlaying || cardState == CardStateOptions.waitingToBePlayed){
			switch(cardType){
			case CardTypeOptions.Minion:
				DissolveMinionCard(0.2f, false);
				break;
			case CardTypeOptions.Tactic:
			case CardTypeOptions.Whispers:
				if(targeted){
					StopCoroutine("DissolveWholeCard");
					if(playCardAnim != null){
						Destroy(playCardAnim);
					}
					object[] parms = new object[] {manager.globalVars.timeToDissolveMinionCard, false};
					StartCoroutine(DissolveWholeCard(parms));
				}
				break;
			}
			
		}
		SetStateInHand();
	}

	/// <summary>
	/// Commits a play: minions dissolve into their board form. Targeted spells start their aim from
	/// the owner's hero and dissolve. Untargeted spells only lose their light here.
	/// </summary>
	public void MoveIntoFieldFromHand(){
		cardState = CardStateOptions.inHandPlaying;
		transform.rotation = Quaternion.Euler(Vector3.zero);
		switch(cardType){
		case CardTypeOptions.Minion:
			DissolveMinionCard(manager.globalVars.timeToDissolveMinionCard, true);
			break;
		case CardTypeOptions.Tactic:
		case CardTypeOptions.Whispers:
			if(targeted){
				manager.StartSpellFrom(this, manager.GetHeroPos(isPlayer));
				manager.StartTargetedSpellAnim();
				StopCoroutine("DissolveWholeCard");
				object[] parms = new object[] {manager.globalVars.timeToDissolveMinionCard, true};
				// Started by name so the StopCoroutine calls by name in MoveBackToHand and
				// OutFromPlayingAreaAnim can interrupt it. Coroutines started with an IEnumerator
				// cannot be stopped by name.
				StartCoroutine("DissolveWholeCard", parms);
			}
			else{
				cardLight.gameObject.SetActive(false);
			}
			break;
		}
	}

	/// <summary>
	/// Used when a dragged card leaves the play area. It undoes the minion dissolve or the targeted
	/// spell effect, rescales targeted spells to the moving size, and returns the state to
	/// inHandMoving.
	/// </summary>
	public void OutFromPlayingAreaAnim(){
		CustomDebug.Log("£££ OutFromPlayingAreaAnim " + cardName);
		switch(cardType){
		case CardTypeOptions.Minion:
			DissolveMinionCard(manager.globalVars.timeToDissolveMinionCard, false);
			break;
		case CardTypeOptions.Tactic:
		case CardTypeOptions.Whispers:
			if(targeted){
				transform.localScale = GetCardInHandMovingScale();
				StopCoroutine("DissolveWholeCard");
				if(playCardAnim != null){
					Destroy(playCardAnim);
				}
				object[] parms = new object[] {manager.globalVars.timeToDissolveMinionCard, false};
				StartCoroutine("DissolveWholeCard", parms);
			}
			break;
		}
		cardState = CardStateOptions.inHandMoving;
	}

	public void CardWaitingToBePlayed(){
		cardState = CardStateOptions.waitingToBePlayed;
	}

	/// <summary>
	/// With dissolveY true, it fades the card-only parts to 0 and leaves the minion parts visible.
	/// With false, it fades the card frame, name background and name back in and fades the minion
	/// frame out. The card is then marked unplayable while dissolving and playable again when
	/// restored.
	/// </summary>
	void DissolveMinionCard(float timeToDissolve, bool dissolveY){
		if(dissolveY == false){
			cardUI.cardFrame.DOFade(1f, timeToDissolve);
			if(cardUI.cardNameBg != null){
				cardUI.cardNameBg.DOFade(1, timeToDissolve);
			}
			cardUI.nameText.DOFade(1f, timeToDissolve);
            minionFrame.DOFade(0f, timeToDissolve);
		}
		float newAlpha = 1f;
		if(dissolveY){newAlpha = 0f;}
		manaIcon.DOFade(newAlpha, timeToDissolve);
		costText.DOFade(newAlpha, timeToDissolve);
		cardUI.nameText.DOFade(newAlpha, timeToDissolve);
		if(cardUI.cardNameBg != null){
			cardUI.cardNameBg.DOFade(newAlpha, timeToDissolve);
		}
		// Empty descriptions are skipped, as are a missing era icon and, below, the race text of
		// cards with no race.
		if(!string.IsNullOrEmpty(descText.text)){
			descText.DOFade(newAlpha, timeToDissolve);
		}
		if(eraIcon != null){
			eraIcon.DOFade(newAlpha, timeToDissolve);
		}
		if(cardRace != Keyword.none){
			raceText.DOFade(newAlpha, timeToDissolve);
		}
        // The placeholder art mark is shown only while dissolved into a unit, when the data marks
        // the art as a placeholder and the global setting allows it.
        placeholderArt.gameObject.SetActive(dissolveY && rawCardData.placeholderArt && GameStaticData.showPlaceholderSign);
		ActivateCard(!dissolveY);
	}

	/// <summary>
	/// Takes object[] because StartCoroutine by name accepts one argument: parms[0] must be a float
	/// time and parms[1] a bool, or the casts throw. The collider is off while dissolving out,
	/// except on heroes.
	/// </summary>
	public IEnumerator DissolveWholeCard(object[] parms){
		float timeToDissolve = (float)parms[0];
		bool dissolveY = (bool)parms[1];
		cardCollider.enabled = !dissolveY || cardType == CardTypeOptions.Hero;
		if(dissolveY){
			// Spells shrink to the played size and, when the prefab exists, spawn the targeted or
			// untargeted play effect, then wait before the fade begins.
			transform.DOScale(Vector3.one * manager.globalVars.spellPlayedScale, timeToDissolve);
			if(SupportMethods.IsSpellType(cardType)){
				GameObject targetPrefab = (targeted) ? manager.battleAnims.playSpellTargetedAnim : manager.battleAnims.playSpellNonTargetAnim;
				float timeBeforeDissolving = (targeted) ? manager.globalVars.timeBeforeDissolveTargetSpellCard : manager.globalVars.timeBeforeDissolveNonTargetSpellCard;
				if(targetPrefab != null){
					playCardAnim = Instantiate(targetPrefab, transform.position, Quaternion.identity);
					yield return new WaitForSeconds(timeBeforeDissolving);
				}
			}
		}
		cardUI.descriptionHolder.gameObject.SetActive(false);
		float newAlpha = 1f;
		if(dissolveY){
			newAlpha = 0f;
		}
		cardUI.cardFrame.DOFade(newAlpha, timeToDissolve);
        cardUI.StopShowingPerfection();
        if (cardUI.cardNameBg != null){
			cardUI.cardNameBg.DOFade(newAlpha, timeToDissolve);
		}
		cardUI.legionIcon.DOFade(newAlpha, timeToDissolve);
		cardUI.iconHolder.DOFade(newAlpha, timeToDissolve);
		cardImage.DOFade(newAlpha, timeToDissolve);
		costText.DOFade(newAlpha, timeToDissolve);
		cardUI.nameText.DOFade(newAlpha, timeToDissolve);
		if(cardUI.cardNameBg != null){
			cardUI.cardNameBg.DOFade(newAlpha, timeToDissolve);
		}
		if(!string.IsNullOrEmpty(descText.text)){
			descText.DOFade(newAlpha, timeToDissolve);
		}
		if(eraIcon != null){
			eraIcon.DOFade(newAlpha, timeToDissolve);
		}
		manaIcon.DOFade(newAlpha, timeToDissolve);
		cardLight.DOFade(newAlpha, timeToDissolve);
		if(SupportMethods.IsUnitType(cardType)){
			minionFrame.DOFade(newAlpha, timeToDissolve);
			healthFrame.DOFade(newAlpha, timeToDissolve);
			attackFrame.DOFade(newAlpha, timeToDissolve);
			healthText.DOFade(newAlpha, timeToDissolve);
			attackText.DOFade(newAlpha, timeToDissolve);
			raceText.DOFade(newAlpha, timeToDissolve);
			cardUI.abilityIcon.DOFade(newAlpha, timeToDissolve);
		}
		
		if(SupportMethods.IsSpellType(cardType)){
			raceText.DOFade(newAlpha, timeToDissolve);
		}
		// The coroutine ends twice the fade time after the fades start.
		yield return new WaitForSeconds(timeToDissolve * 2);
	}

	/// <summary>
	/// Puts a played minion onto the board. Unless keepStatus is set it gets summon sickness, and
	/// it takes its order slot. After the delay it becomes a minion at its current position as
	/// home. It bounces to board scale with a ground landing and plays its optional custom sound
	/// and delayed summon effect. Only then does the state become inPlay and the trait animations
	/// run. If the object was deactivated during any wait, it stops early.
	/// </summary>
	public IEnumerator MinionPlayedIntoField(float delay, int unitInPlayCounter, bool doTransformAnim, bool keepStatus = false){
		transform.rotation = Quaternion.Euler(Vector3.zero);
        if(!keepStatus){
		    summonSickness = SummonSickness.summonSickness;
        }
		orderInPlay = unitInPlayCounter;
		yield return new WaitForSeconds(delay);
		SetUnitInPlayLayer();
		cardUI.ChangeCardToMinion(doTransformAnim);
		originalPosInPlay = transform.position;
		if(gameObject.activeSelf == false){
			yield break;
		}
		cardUI.minionFrame.sprite = manager.cardSprites.GetFrameInPlaySprite(rawCardData);
		animFlag = true;
		transform.DOScale(manager.GetUnitSizeInPlay(cardType, isPlayer), manager.globalVars.attackStepTime).SetEase(Ease.OutElastic).OnComplete(FinishedAnim);
		LandOnGround(true);

		SoundAsset customSummonSound = rawCardData.GetSummonSound();
            if (customSummonSound != null && customSummonSound.clip != null)
            {
                manager.PlaySoundAsset(customSummonSound);
			}

			GameObject animObj = rawCardData.summonAnimDelayed.Load() as GameObject;
            if ( animObj != null)            
            {
                Instantiate((rawCardData.summonAnimDelayed.Load() as GameObject), transform.position, Quaternion.identity);
            }

        while (animFlag){
			yield return delay;
		}
		if(gameObject.activeSelf == false){
			yield break;
		}
		cardState = CardStateOptions.inPlay;
		if(cardUI.createdByText != null){
			cardUI.createdByText.gameObject.SetActive(false);
		}
		//Status traits
		yield return StartCoroutine(ActivateTraitsOnSummon());
		if(hasSummonSickness){
			cardUI.StartSummonSicknessAnim();
		}
	}

	/// <summary>
	/// Plays each trait animation one after another, waiting for each. The order matters only at
	/// the end, where fast and flank may overwrite summon sickness and set canAct, and the light is
	/// then refreshed once.
	/// </summary>
	public IEnumerator ActivateTraitsOnSummon(bool playSound = true){
		//Debug traits
		if(currentBacklash){
			yield return StartCoroutine(ActivateTraitAnim(DefinedTrait.backlash, playSound));
		}
		if(currentSyphon){
			yield return StartCoroutine(ActivateTraitAnim(DefinedTrait.syphon, playSound));
		}
		if(currentCoward){
			yield return StartCoroutine(ActivateTraitAnim(DefinedTrait.coward, playSound));
		}
		if(currentCovert){
			yield return StartCoroutine(ActivateTraitAnim(DefinedTrait.covert, playSound));
		}
		if(currentSneak){
			yield return StartCoroutine(ActivateTraitAnim(DefinedTrait.sneak, playSound));
		}
		// Stealth is tested on the base flag rather than a current value.
		if(stealth){
			yield return StartCoroutine(ActivateTraitAnim(DefinedTrait.stealth, playSound));
		}
		if(currentCantAttack){
			yield return StartCoroutine(ActivateTraitAnim(DefinedTrait.cantAttack, playSound));
		}
		if(currentTainted){
			yield return StartCoroutine(ActivateTraitAnim(DefinedTrait.tainted, playSound));
		}
		//Normal traits
		if(currentFrontLine){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.frontLine, playSound));
		}
		if(currentUnstoppable){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.unstoppable, playSound));
		}
		if(currentFlying){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.flying, playSound));
		}
		if(growth){
			yield return StartCoroutine(ActivateTraitAnim(DefinedTrait.growth, playSound));
		}
		if(currentBloodThirst){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.bloodThirst, playSound));
		}
		if(currentInvulnerable){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.invulnerable, playSound));
		}
		if(currentCorrupt){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.corrupt, playSound));
		}
		if(currentMarkOfChaos > 0){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.markOfChaos, playSound));
		}
		if(showPerfection){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.perfection, playSound));
		}
		if(showRage){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.rage, playSound));
		}
		if(giantKiller){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.giantKiller, playSound));
		}
		if(currentCleave > 0){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.cleave, playSound));
		}
		if(currentBerzerk){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.berzerk, playSound));
		}
		if(currentPoisonous){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.poisonous, playSound));
		}
		if(currentMaintenance > 0){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.maintenance, playSound));
		}
		if(currentWhileInPlay){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.whileInPlayAbility, playSound));
		}
		if(currentSurvivor > 0){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.survivor, playSound));
		}
		if(currentRelentless){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.relentless, playSound));
		}
		if(currentDropPod)
        {
            currentDropPodHealth = GameStaticData.dropPodMaxHealth;
            yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.dropPod, playSound));
			UpdateFigures();
        }

        if (currentShield)
        {
            yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.shield, playSound));
        }

        if (currentUnstunnable){
			yield return StartCoroutine(ActivateTraitAnim(DefinedTrait.unstunnable, playSound));
		}
		if(currentBerzerk){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.berzerk, playSound));
		}
		if(currentFast){//Has to be after any other summon Sickness
			summonSickness = SummonSickness.noSickness;
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.fast, playSound));
			canAct = true;
		}
		if(currentFlank && hasSummonSickness){//Has to be after any other summon Sickness
			summonSickness = SummonSickness.flankSickness;
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.flank, playSound));
			canAct = true;
		}
        cardUI.UpdateLightInPlay();
	}

	/// <summary>
	/// Switches sides and reapplies summon sickness as a new arrival would: none with fast, flank
	/// sickness with flank, otherwise full sickness.
	/// </summary>
	public void ChangeOwner(){
		isPlayer = !isPlayer;
		if(currentFast){
			summonSickness = SummonSickness.noSickness;
		}
		else if(currentFlank){
			summonSickness = SummonSickness.flankSickness;
		}
		else{
			summonSickness = SummonSickness.summonSickness;
		}
	}

	/// <summary>
	/// Shows the hero arriving. It starts at 1.5 times the minion board scale, fades in (stats too
	/// when showStats) for 0.3 * waitMult seconds, then bounces down to hero scale with a ground
	/// landing and plays the trait animations. When waitMult is not 1, the hero is lowered 0.2
	/// units during the fade and lifted back afterwards.
	/// </summary>
	public IEnumerator HeroLandIntoField(bool showStats, float waitMult = 1){
		transform.localScale = 1.5f * Vector3.one * manager.globalVars.minionInPlayScale * manager.GetUnitSizeRatio(isPlayer);
		if(waitMult != 1f){
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y - 0.2f, transform.localPosition.z);
		}
		animFlag = true;
		float newAlpha = 1f;
		float timeToDissolve = 0.3f;
		minionFrame.DOFade(newAlpha, timeToDissolve);
		cardImage.DOFade(newAlpha, timeToDissolve);
		cardUI.legionIcon.DOFade(newAlpha, timeToDissolve);
        cardUI.iconHolder.DOFade(newAlpha, timeToDissolve);
		for(int i=0; i < cardUI.traitIcons.Length; i++){
			cardUI.traitIcons[i].DOFade(newAlpha, timeToDissolve);
		}
		if(showStats){
			healthFrame.DOFade(newAlpha, timeToDissolve);
			attackFrame.DOFade(newAlpha, timeToDissolve);
			healthText.DOFade(newAlpha, timeToDissolve);
			attackText.DOFade(newAlpha, timeToDissolve);
		}
		yield return new WaitForSeconds(timeToDissolve * waitMult);
		if(waitMult != 1f){
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + 0.2f, transform.localPosition.z);
		}
		transform.DOScale(Vector3.one * manager.globalVars.heroInPlayScale * manager.GetUnitSizeRatio(isPlayer), manager.globalVars.attackStepTime).SetEase(Ease.OutElastic).OnComplete(FinishedAnim);
		LandOnGround(true);
		while(animFlag){
			yield return delay;
		}
		yield return StartCoroutine(ActivateTraitsOnSummon());
	}

	/// <summary>
	/// Tutorial intro for the health or attack icon. It starts 4 times larger and 1.5 units to the
	/// right for health or left for attack. After a 0.3-second delay it shrinks and moves home, and
	/// the text fades in after 0.4 seconds, which ends the wait.
	/// </summary>
	public IEnumerator TutorialIconAnim(bool isHealth){
		SpriteRenderer animIcon = (isHealth) ? healthFrame : attackFrame;
		TextMeshPro animText = (isHealth) ? healthText : attackText;
		animIcon.transform.localScale = 4 * Vector3.one;
		Vector2 originalIconPos = animIcon.transform.position;
		float xOffset = (isHealth) ? 1.5f : -1.5f;
		animIcon.transform.position = new Vector2(originalIconPos.x + xOffset, originalIconPos.y);
		animFlag = true;
		float stepTime = 0.2f;
		animIcon.DOFade(1f, stepTime);
		animIcon.transform.DOScale(Vector3.one, stepTime).SetDelay(1.5f * stepTime).SetEase(Ease.OutCubic);
		animIcon.transform.DOMove(originalIconPos, stepTime, false).SetDelay(1.5f * stepTime).SetEase(Ease.OutCubic);
		animText.DOFade(1f, stepTime).SetDelay(2 * stepTime).OnComplete(FinishedAnim);
		while(animFlag){
			yield return delay;
		}
	}

	public void SetAsUnitInPlay(){
		cardState = CardStateOptions.inPlay;
		cardUI.SetObjectVisibility(cardState);
	}

	/// <summary>
	/// Marks the spell as in the cemetery first, dissolves it using delay as the fade time, then
	/// resolves its effect with no target before storing it.
	/// </summary>
	public IEnumerator NonTargetSpellPlayed(float delay){
		cardState = CardStateOptions.inCemetery;
		object[] parms = new object[] {delay, true};
		yield return StartCoroutine(DissolveWholeCard(parms));
		rawCardData.OnCardPlayedWithTarget(manager, this, this, null);
		GoToCemetery();
	}

	/// <summary>
	/// Resolves a targeted spell immediately, with no dissolve wait here.
	/// </summary>
	public void TargetedSpellPlayed(CardScript actingCard, CardScript targetCard){
		cardState = CardStateOptions.inCemetery;
		rawCardData.OnCardPlayedWithTarget(manager, this, actingCard, targetCard);
		GoToCemetery();
	}

	/// <summary>
	/// Puts the unit into the attacking state while its ability is chosen. CancelActiveAbility
	/// returns it to inPlay and recomputes canAct.
	/// </summary>
	public void SetupActiveAbility(){
		cardState = CardStateOptions.inPlayAttacking;
	}

	public void CancelActiveAbility(){
		cardState = CardStateOptions.inPlay;
		ActivateMinion(isPlayer);
	}

	/// <summary>
	/// Using an ability counts as this turn's attack. Reaching exactly one action with blood thirst
	/// queues its highlight.
	/// </summary>
	public void UsedActiveAbility(){
		attacksThisTurn ++;
		if(ActivateBloodThirst()){
            SendHighlightBloodThirstAction();
		}
		if(cardState == CardStateOptions.inPlayAttacking){
			cardState = CardStateOptions.inPlay;
		}
	}

	public void HighlightBloodThirst(){
        cardUI.HighlightBloodThirst();
		PlayTriggerAnim(manager.battleAnims.bloodThirstAnim);
		manager.PlaySound(BattleSounds.ActivateBloodThirst);
	}

    private void SendHighlightBloodThirstAction()
    {
        BattleAction newAction = new BattleAction();
        newAction.actionType = BattleActionType.bloodThirstAnim;
        newAction.isPlayer = isPlayer;
        newAction.actingCard = this;
        manager.AddAutoActionToQueue(newAction, manager.globalVars.instantPriority);
    }

	/// <summary>
	/// True only right after the first action on the owner's turn for a living blood thirst unit: 1
	/// attack made gives true, and 0 or 2 give false.
	/// </summary>
	public bool ActivateBloodThirst(){
		return currentBloodThirst && attacksThisTurn == 1 && isPlayer == manager.IsPlayerTurn() && cardState != CardStateOptions.waitingToDie;
	}
	
	/// <summary>
	/// DisplayingActiveAbility lights the unit in the playable colour and sets the flag that keeps
	/// Update from replacing that light.
	/// </summary>
	public void DisplayingActiveAbility(){
		minionLight.color = manager.cardSprites.cardPlayableColor;
		minionLight.gameObject.SetActive(true);
		displayingAbilityFlag = true;
	}

	public void StopDisplayingActiveAbility(){
		minionLight.gameObject.SetActive(false);
		displayingAbilityFlag = false;
	}

	/// <summary>
	/// Only player-initiated attacks tell the manager where the attack starts from. Every attack
	/// lifts the unit through PrepareAttack.
	/// </summary>
	public void SetupAttack(bool playSound, bool playerInitiated = false){
		cardState = CardStateOptions.inPlayAttacking;
		if(isPlayer && playerInitiated){
			manager.StartAttackFrom(this, transform.position, playerInitiated);
		}
		StartCoroutine(PrepareAttack(true, playSound));
	}

	/// <summary>
	/// Random damage asks the manager for a value with damageValue and secondaryValue + 1 as bounds
	/// and becomes Magic damage. The result is marked absorbed when a drop pod, shield or
	/// invulnerability is present.
	/// </summary>
	public DamageInfo GetAdjustedDamage(DamageInfo grossDamage){
		int damageValue = (grossDamage.damageType == DamageType.Random) ?
				manager.GetRandomInt(grossDamage.damageValue, grossDamage.secondaryValue + 1) : grossDamage.damageValue;
		DamageType damageType = (grossDamage.damageType == DamageType.Random) ? DamageType.Magic : grossDamage.damageType;
		bool damageAbsorbed = currentDropPod || currentShield || currentInvulnerable;
		return new DamageInfo(grossDamage.actingCard, damageValue, damageType, 0, damageAbsorbed);
	}

	public void CancelAttackNonRoutine(){
		StartCoroutine(CancelAttack());
	}

    /// <summary>
    /// Does nothing unless the unit is still in its attacking state, then lowers it back through
    /// PrepareAttack.
    /// </summary>
    public IEnumerator CancelAttack()
    {
        if (cardState != CardStateOptions.inPlayAttacking)
        {
            CustomDebug.LogWarning("CancelAttack from card no longer inPlayAttacking " + cardName);
            yield break;
        }
        yield return StartCoroutine(PrepareAttack(false));
    }

	/// <summary>
	/// Raising moves the unit to OverElements, hides stealth, scales it up and plays the attack
	/// sound, with an optional custom sound one poll later. Lowering moves it back to Elements,
	/// restores board scale with a ground landing, and shows stealth again once done. canAct is
	/// recomputed either way.
	/// </summary>
	IEnumerator PrepareAttack(bool attackingY, bool playSound = true){
		cardState = (attackingY) ? CardStateOptions.inPlayAttacking : CardStateOptions.inPlay;
		animFlag = true;
		string newLayer = (attackingY) ? "OverElements" : "Elements";
		cardUI.SetSortingLayer(newLayer);
		ActivateMinion(isPlayer);
        Vector3 originalScale = manager.GetUnitSizeInPlay(cardType, isPlayer);
        if (attackingY)
        {
            cardUI.StopShowingStealth();
            transform.DOScale(originalScale * manager.globalVars.attackingMinionSizeIncrease, manager.globalVars.attackStepTime).SetEase(Ease.OutCubic).OnComplete(FinishedAnim);
            manager.PlaySound(BattleSounds.MinionInitiatingAttack);

            SoundAsset customAttackSound = rawCardData.GetAttackSound();
            if (playSound && customAttackSound != null && customAttackSound.clip != null)
            {
                yield return delay;
                manager.PlaySoundAsset(customAttackSound);
			}
		}
        else
        {
            transform.DOScale(originalScale, manager.globalVars.attackStepTime).SetEase(Ease.OutElastic).OnComplete(FinishedAnim);
            LandOnGround(false);
        }
        
		while(animFlag){
			yield return delay;
		}
		if(attackingY == false && stealth){
			cardUI.ShowStealth();
		}
	}

	/// <summary>
	/// Shakes the camera and puts dust 0.42 units below the art. Big units and heroes use the big
	/// blast and the huge stomp sound, and others use the small ones. The particle is skipped when
	/// particles are disabled or prefabs are missing.
	/// </summary>
	void LandOnGround(bool addGroundCrash){
		manager.camShake.LandInGroundShake(this);
		Vector2 basePos = new Vector2(cardImage.transform.position.x, cardImage.transform.position.y - 0.42f);
		if(SupportMethods.GetUnitSize(this) == UnitSize.big || cardType == CardTypeOptions.Hero){
			if(manager.cardSprites != null && manager.battleAnims.dustBlastBig != null && !GameStaticData.disableParticles){
				Instantiate(manager.battleAnims.dustBlastBig.gameObject, basePos, Quaternion.identity);
			}
			manager.PlaySound(BattleSounds.MinionStompGroundHuge);
		}
		else{
			if(manager.cardSprites != null && manager.battleAnims.dustBlastSmall != null && !GameStaticData.disableParticles){
				Instantiate(manager.battleAnims.dustBlastSmall.gameObject, basePos, Quaternion.identity);
			}
			manager.PlaySound(BattleSounds.MinionStompGround);
		}
	}

	/// <summary>
	/// Counts the attack, then lunges to a point attackMargin short of the target along the line
	/// between them. From (0,0) to (4,0) with a margin of 1, it stops at (3,0). Impact effects fire
	/// a tenth of a step in. The second, delayed scale tween clears animFlag, and AfterAttack then
	/// takes the unit home.
	/// </summary>
	public IEnumerator AttackAnim(Vector2 pos){
		animFlag = true;
		attacksThisTurn ++;
		Vector2 attPos = pos - (pos - (Vector2)transform.position).normalized * manager.globalVars.attackMargin;
		float originalScale = (cardType == CardTypeOptions.Hero) ? manager.globalVars.heroInPlayScale : manager.globalVars.minionInPlayScale;
		transform.DOMove(attPos, manager.globalVars.attackStepTime, false).SetEase(Ease.OutElastic);
		transform.DOScale(Vector3.one * originalScale * manager.GetUnitSizeRatio(!isPlayer), manager.globalVars.attackStepTime).SetEase(Ease.OutElastic);
		transform.DOScale(Vector3.one * originalScale * manager.globalVars.attackingMinionSizeIncrease * manager.GetUnitSizeRatio(isPlayer), manager.globalVars.attackStepTime).SetDelay(1.5f * manager.globalVars.attackStepTime).OnComplete(FinishedAnim);
		yield return new WaitForSeconds(manager.globalVars.attackStepTime/10f);
		manager.camShake.AttackShake(this);
		ResolveAttackAnimationEffects(pos);
		while(animFlag){
			yield return delay;
		}
		yield return StartCoroutine(AfterAttack());
	}

	/// <summary>
	/// Impact strength follows the attacker's size. Big units shake 6 for 0.4 seconds with the
	/// large sound. Medium units shake 4 for 0.3 seconds. Small units and any other size shake 2
	/// for 0.3 seconds with the small particle.
	/// </summary>
	void ResolveAttackAnimationEffects(Vector2 pos){
		BattleSounds attackSound = BattleSounds.MinionImpactFromAttackLarge;
		GameObject impactParticle = manager.battleAnims.attackBigAnim;
		int shakeAmount = 1;
		float shakeDuration = 0.3f;
		switch(SupportMethods.GetUnitSize(this)){
		case UnitSize.big:
			attackSound = BattleSounds.MinionImpactFromAttackLarge;
			impactParticle = manager.battleAnims.attackBigAnim;
			shakeAmount = 6;
			shakeDuration = 0.4f;
			break;
		case UnitSize.medium:
			attackSound = BattleSounds.MinionImpactFromAttackMedium;
			impactParticle = manager.battleAnims.attackBigAnim;
			shakeAmount = 4;
			break;
		case UnitSize.small: default:
			attackSound = BattleSounds.MinionImpactFromAttackSmall;
			impactParticle = manager.battleAnims.attackSmallAnim;
			shakeAmount = 2;
			break;
		}
		manager.PlaySound(attackSound);
		manager.camShake.DoScreenShake(shakeAmount, shakeDuration);
		if(impactParticle != null && !GameStaticData.disableParticles){
			Instantiate(impactParticle, pos, Quaternion.identity);
		}
	}

	/// <summary>
	/// A sneak attack has no lunge. The attacker recoils 1 unit away from the target for 0.3
	/// seconds, waits 0.33 seconds, then returns home through AfterAttack.
	/// </summary>
	public IEnumerator ResolveSneakAttack(CardScript target){
		animFlag = true;
		attacksThisTurn ++;
		float duration = 0.3f;
		DoPushBack(1.0f, target.transform.position, duration, 0f);
		yield return new WaitForSeconds(1.1f * duration);
		yield return StartCoroutine(AfterAttack());
	}

	public void ReceiveSneakAttackAnim(CardScript attacker){
		PlayTriggerAnim(manager.battleAnims.sneakAttackAnim);
		manager.PlaySound(BattleSounds.SneakAttack);
		manager.camShake.AttackShake(attacker);
	}

	/// <summary>
	/// Pulls pos back toward this card by the horizontal and vertical margins on each axis where
	/// they differ. For a sneak, each offset is reduced by 0.5 horizontally and 0.8 vertically. An
	/// axis where pos equals this card's coordinate is left unchanged.
	/// </summary>
	Vector2 GetEnemyCornerPos(Vector2 pos, bool isSneak){
		float newX = pos.x;
		float newY = pos.y;
		if(pos.x > transform.position.x){
			newX -= manager.globalVars.horizontalMinionMargin;
			if(isSneak){
				newX += 0.5f;
			}
		}
		if(pos.x < transform.position.x){
			newX += manager.globalVars.horizontalMinionMargin;
			if(isSneak){
				newX -= 0.5f;
			}
		}
		if(pos.y > transform.position.y){
			newY -= manager.globalVars.verticalMinionMargin;
			if(isSneak){
				newY += 0.8f;
			}
		}
		if(pos.y < transform.position.y){
			newY += manager.globalVars.verticalMinionMargin;
			if(isSneak){
				newY -= 0.8f;
			}
		}
		Vector2 result = new Vector2(newX, newY);
		CustomDebug.Log("******** Result " + result.ToString());
		return result;

	}

	public void RemoveMinionFrame(){
		SupportMethods.SetSpriteAlpha(cardUI.minionFrame, 0);
	}

	public void SetSortingOrder(int newOrder){
		cardUI.SetSortingOrder(newOrder);
	}

	public void SetSortingLayer(string layerName){
		cardUI.SetSortingLayer(layerName);
	}

	/// <summary>
	/// During the mulligan, player cards sit in GameFX and enemy cards in Hand.
	/// </summary>
	public void SetMulliganSortingLayer(){
		string layerName = (isPlayer) ? "GameFX" : "Hand";
		cardUI.SetSortingLayer(layerName);
	}

	/// <summary>
	/// Moves home over one step and restores the board scale after a further step, which clears
	/// animFlag. It then snaps position and rotation, returns to Elements and inPlay, and queues
	/// the blood thirst highlight if this was the first action.
	/// </summary>
	IEnumerator AfterAttack(){
		animFlag = true;
		transform.DOMove(originalPosInPlay, manager.globalVars.attackStepTime, false);
		transform.DOScale(manager.GetUnitSizeInPlay(cardType, isPlayer), manager.globalVars.attackStepTime).SetDelay(manager.globalVars.attackStepTime).OnComplete(FinishedAnim);
		while(animFlag){
			yield return delay;
		}
		cardUI.SetSortingLayer("Elements");
		transform.position = originalPosInPlay;
		transform.rotation = Quaternion.identity;
		cardState = CardStateOptions.inPlay;
		if(ActivateBloodThirst()){
            SendHighlightBloodThirstAction();
		}
	}

	/// <summary>
	/// How far the defender is pushed depends on the attacker's size, and the push starts 0.3 steps
	/// in, about when the lunge lands.
	/// </summary>
	public void ReceiveAttackAnim(Vector2 pos, CardScript attacker){
		float pushBackFactor = SupportMethods.GetPushBackFactor(SupportMethods.GetUnitSize(attacker));
		DoPushBack(pushBackFactor, pos, manager.globalVars.attackStepTime, manager.globalVars.attackStepTime * 0.3f);
	}

	/// <summary>
	/// Pushes the unit pushBackFactor units straight away from awayFromPos: at (2,0) pushed from
	/// (0,0) with factor 1, it goes to (3,0). The second tween starts when the first ends and
	/// returns it to its home slot.
	/// </summary>
	public void DoPushBack(float pushBackFactor, Vector2 awayFromPos, float duration, float delay){
		Vector2 directionAway = (Vector2)transform.position + ((Vector2)transform.position - awayFromPos).normalized * pushBackFactor;
		transform.rotation = Quaternion.identity;
		transform.DOMove(directionAway, duration).SetEase(Ease.OutElastic).SetDelay(delay);
		transform.DOMove(originalPosInPlay, duration).SetDelay(duration + delay);
	}

	/// <summary>
	/// Shake strength grows with shakeScale: 0.05 horizontally and 0.03 vertically per step, with
	/// vibrato 13 and randomness 30.
	/// </summary>
	public void DoUnitShake(int shakeScale, float duration){
		transform.DOShakePosition(duration, new Vector3(shakeScale * 0.05f, shakeScale * 0.03f, 0), 13, 30, false, true);
	}

	/// <summary>
	/// Applies the hit at once, before any animation. Shield or invulnerability takes nothing.
	/// Otherwise a drop pod takes the damage instead of the unit, and if neither applies, health
	/// drops. Non-sentenced damage to a sentenced unit queues an extra hit of the sentenced amount,
	/// and that hit, being sentenced damage, does not add another.
	/// </summary>
	public IEnumerator ReceiveDamage(UnitDeathType deathType, DamageInfo damageInfo){
        if(currentShield || currentInvulnerable){
		}
        else if (currentDropPod)
        {
            currentDropPodHealth -= damageInfo.damageValue;
        }
        else
        {
            currentHealth -= damageInfo.damageValue;
        }

        //Sentenced Damage
        if(currentSentenced > 0 && !GameStaticData.IsSentencedDamage(damageInfo.damageType)){
        	CustomDebug.Log("Adding sentenced damage " + currentSentenced + " to " + cardName);
        	DamageInfo sentencedDamage = new DamageInfo(damageInfo.actingCard, currentSentenced, 
				(damageInfo.damageType == DamageType.Attack) ? DamageType.SentencedCombat : DamageType.Sentenced, -1, false);
			List<CardScript> targets = new List<CardScript>();
			targets.Add(this);
			manager.DealMultiDamage(sentencedDamage, targets, 2, false, this, false);
        }

		// Wait for an earlier hit's number animation to finish, so numbers appear one at a time.
		while(wholeDamageAnimFlag){
			yield return delay;
		}

		if(GameStaticData.IsSentencedDamage(damageInfo.damageType)){
			HighlightIcon(DefinedTrait.sentenced);
			PlayTriggerAnim(manager.battleAnims.sentencedDamageAnim);
			yield return new WaitForSeconds(0.4f);
		}

		// The health text updates before the damage number pops. Absorbed hits show "0" and others
		// show the minus amount.
		UpdateHealthText();
		wholeDamageAnimFlag = true;
		damageText.transform.localScale = Vector3.one * 0.001f;
		damageText.gameObject.SetActive(true);
		damageIcon.gameObject.SetActive(true);
		Color damageIconColor = damageIcon.color;
		damageIconColor.a = 0;
		damageIcon.color = damageIconColor;
		damageIcon.transform.localScale = Vector3.one * 0.01f;
        if(currentShield || currentInvulnerable){
		    damageText.text = "0";
        }
        else{
		    damageText.text = "-" + damageInfo.damageValue.ToString();
        }
		damageIcon.DOFade(0.8f, manager.globalVars.damageTextBumpTime).SetEase(Ease.OutCubic);
		damageAnimFlag = true;
		// Tutorial matches run these damage timings 15% slower.
		float damageAnimDuration = (manager.matchType == MatchType.Tutorial) ? 
			manager.globalVars.damageTextBumpTime * 1.15f : manager.globalVars.damageTextBumpTime;
		damageIcon.transform.DOScale(manager.globalVars.damageIconOriginalScale * Vector3.one, damageAnimDuration).SetEase(Ease.InCubic);
		damageText.transform.DOScale(manager.globalVars.damageTextOriginalScale * Vector3.one, damageAnimDuration).SetEase(Ease.InCubic).OnComplete(AfterDamageAnim);	
   
		while(damageAnimFlag){
			yield return delay;
		}
		
		float afterDamageAnimDuration = (manager.matchType == MatchType.Tutorial) ? 
			manager.globalVars.damageAfterBumpTime * 1.15f : manager.globalVars.damageAfterBumpTime;
		yield return new WaitForSeconds(afterDamageAnimDuration);
		damageIcon.DOFade(0f, damageAnimDuration).SetEase(Ease.OutQuart);
		damageText.gameObject.SetActive(false);
        // A shield is used up only by a hit with positive damage, and both its base flag and any
        // granted effect are removed.
        if (currentShield && damageInfo.damageValue > 0)
        {
            RemoveBuffedTrait(DefinedTrait.shield);
            RemoveTrait(DefinedTrait.shield);
            StartCoroutine(cardUI.RemoveStatusAnim(DefinedTrait.shield, 0));
        }

		// Queued damage estimates are cleared once a real hit lands, and then the death check
		// runs.
		if(pendingDamage != null){
			pendingDamage.Clear();
		}
		CheckIfDead(deathType, damageInfo);
		yield return new WaitForSeconds(damageAnimDuration + 0.1f);
		damageIcon.gameObject.SetActive(false);	
		wholeDamageAnimFlag = false;

	}

	/// <summary>
	/// Collects hits that are about to land, so EnoughPendingDamageToDie can predict death before
	/// they resolve.
	/// </summary>
	public void RecordPendingDamage(DamageInfo newDamage){
		CustomDebug.Log("RecordPendingDamage for " + cardName);
		if(pendingDamage == null){
			pendingDamage = new List<DamageInfo>();
		}
		pendingDamage.Add(newDamage);
	}

	/// <summary>
	/// Simulates the queued hits in order. A shield ignores the first hit. Damage first breaks a
	/// drop pod (resetting the total), then uses up survivor, and the sentenced amount is added to
	/// each later hit. Example: health 3, survivor 2 and hits [3,2]. The first hit uses up
	/// survivor, and the second reaches 2, at least the survivor value, so it returns true.
	/// </summary>
	public bool EnoughPendingDamageToDie(){
		CustomDebug.Log("Check EnoughPendingDamageToDie for " + cardName);
		if(pendingDamage == null){
			return false;
		}
		int cumulativeDamage = 0;
        bool clearedDropPod = false;
        bool clearedSurvivor = false;
        for (int i=0; i < pendingDamage.Count; i++)
        {
            CustomDebug.Log("Check pendingDamage " + i + " for " + cardName + ", value " + pendingDamage[i].damageValue + ", cumulative " +
                cumulativeDamage + ", clearedDropPod " + clearedDropPod + ", clearedSurvivor " + clearedSurvivor);

            if (currentShield && i == 0)
            {
                continue;
            }
            cumulativeDamage += pendingDamage[i].damageValue;
			if(currentDropPod && clearedDropPod == false && cumulativeDamage >= currentDropPodHealth){
				clearedDropPod = true;
				cumulativeDamage = 0;
			}
			else{
				if(currentSurvivor > 0 && clearedSurvivor == false && cumulativeDamage >= currentHealth){
					clearedSurvivor = true;
					cumulativeDamage = 0;
				}
				if(currentSentenced > 0){
					cumulativeDamage += currentSentenced;
				}
				if(currentSurvivor > 0){
					if(clearedSurvivor == false && cumulativeDamage >= currentHealth){
						clearedSurvivor = true;
						cumulativeDamage = 0;
					}
					else if(clearedSurvivor == true && cumulativeDamage >= currentSurvivor){
						return true;
					}
				}
				else if(cumulativeDamage >= currentHealth)
					{
                    return true;
                }
			}
        }
        return false;
    }

    public void RecordPendingHealing(HealInfo newHeal){
		CustomDebug.Log("RecordPendingHealing for " + cardName);
		if(pendingHealing == null){
			pendingHealing = new List<HealInfo>();
		}
		pendingHealing.Add(newHeal);
	}

	/// <summary>
	/// Adds queued heals until they cover the missing health. With 4 missing and heals [1,3], it
	/// returns true on the second. With no damage, any queued heal returns true, since 0 is at
	/// least 0.
	/// </summary>
	public bool EnoughPendingHealingToFull(){
		if(pendingHealing == null){
			return false;
		}
		int cumulativeHealing = 0;
		for(int i=0; i < pendingHealing.Count; i++){
			cumulativeHealing += pendingHealing[i].healValue;
			if(cumulativeHealing >= GetCurrentDamage()){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Fires the attack trigger. When this card is the attacker, it also queues removal of its
	/// effects that last until its next attack.
	/// </summary>
	public void ResolveUnitAttacked(CardScript actingCard, CardScript targetCard){

		rawCardData.OnTrigger(AbilityTrigger.UnitAttack, manager, this, actingCard, targetCard);
		if(actingCard == this){
            for (int i=0; i < activeEffects.Count; i++)
            {
                if (activeEffects[i].untilNextAttack)
                {
                    SendRemoveEffect(activeEffects[i], 1);
                }
            }
		}
	}

	/// <summary>
	/// Absorbed damage triggers nothing, and sentenced damage matters only to the card that took
	/// it. As attacker with attack damage, syphon heals its own hero by 1 and poisonous poisons a
	/// damaged minion. Cards not already dying then fire their damage triggers, and Rage fires
	/// once, or twice with double rage.
	/// </summary>
	public void ResolveDamageDealt(CardScript damagedCard, DamageInfo damageInfo){
		if(damageInfo.damageAbsorbed){
			return;
		}
		if(GameStaticData.IsSentencedDamage(damageInfo.damageType) && damagedCard != this){
			return;
		}
		if(damageInfo.actingCard != null){
			if(damageInfo.actingCard == this){
				if(currentSyphon && damageInfo.damageType == DamageType.Attack){
					manager.HealOneCharacter(this, manager.GetHero(isPlayer), 1, 1, false, HealType.Syphon);
				}
				if(currentPoisonous && damagedCard.cardType == CardTypeOptions.Minion && damageInfo.damageType == DamageType.Attack){
					CardEffect poisonEffect = new CardEffect();
					poisonEffect.buffType = BuffType.addTrait;
					poisonEffect.trait = DefinedTrait.poisoned;
					poisonEffect.enchantingCard = this;
					manager.AddEffect(damagedCard, poisonEffect, 1, false, this, false);
				}
			}
		}
		if(cardState != CardStateOptions.waitingToDie){
			rawCardData.OnTrigger(AbilityTrigger.UnitDamaged, manager, this, damageInfo.actingCard, damagedCard, damageInfo);
			if(damageInfo.damageType == DamageType.Magic){
				rawCardData.OnTrigger(AbilityTrigger.UnitDamagedByAbility, manager, this, damageInfo.actingCard, damagedCard, damageInfo);
			}
			if(damagedCard == this && rawCardData.HasRage()){
				rawCardData.OnTrigger(AbilityTrigger.Rage, manager, this, damageInfo.actingCard, damagedCard, damageInfo);
				if(currentDoubleRage){
					rawCardData.OnTrigger(AbilityTrigger.Rage, manager, this, damageInfo.actingCard, damagedCard, damageInfo);
				}
			}
		}
	}

	/// <summary>
	/// Notifies this card of a played card and of any summon. When this is the played card, it also
	/// clears the perfection hint and refreshes icons.
	/// </summary>
	public void ResolveCardPlayed(CardScript cardPlayed, CardScript targetCard){
		rawCardData.OnCardPlayedWithTarget(manager, this, cardPlayed, targetCard);
		ResolveUnitSummoned(cardPlayed, targetCard);
        if (cardPlayed == this)
        {
            cardUI.StopShowingPerfection();
            UpdateTraitIcons();
        }
    }

    /// <summary>
    /// Dying cards ignore summons. Others react only to other minions, not to themselves or spells.
    /// </summary>
    public void ResolveUnitSummoned(CardScript cardPlayed, CardScript targetCard){
		if(cardState == CardStateOptions.waitingToDie){
			return;
		}
		if(cardPlayed != this && cardPlayed.cardType == CardTypeOptions.Minion){
			rawCardData.OnTrigger(AbilityTrigger.OtherUnitSummoned, manager, this, cardPlayed, targetCard);
		}
	}

	/// <summary>
	/// Abilities that need loading alternate. The first use loads: it runs the loading logic, or
	/// else plays the load effect and sound. The next use resolves the ability and unloads it
	/// again. Abilities without loading resolve every time.
	/// </summary>
	public void ResolveActiveAbilityPlayed(CardScript actingCard, CardScript targetCard){
		if(!hasActiveAbility){
			CustomDebug.LogWarning("Can't resolve active ability for " + cardName);
			return;
		}
		if(rawCardData.activeAbility.needsLoading && !activeAbilityLoaded){
			CustomDebug.Log("Loading ability for " + cardName);
			activeAbilityLoaded = true;
			if(rawCardData.activeAbility.loadingAbilityLogic != null){
				rawCardData.activeAbility.loadingAbilityLogic.TriggerEnchantment(manager, this, targetCard);
			}
			else{
				if(manager.battleAnims.loadAbilityAnim != null && !GameStaticData.disableParticles){
					Instantiate(manager.battleAnims.loadAbilityAnim, cardUI.cardImage.transform.position, Quaternion.identity);
				}
				manager.PlaySound(BattleSounds.ActivateLoadAbility);
			}
			UpdateTraitIcons();
		}
		else{
			rawCardData.ResolveActiveAbility(manager, this, actingCard, targetCard);
			if(rawCardData.activeAbility.needsLoading){
				activeAbilityLoaded = false;
				UpdateTraitIcons();
			}
		}
	}

    /// <summary>
    /// Uses the destroyed variant (1) of the removal animation when the pod was broken, then
    /// refreshes the numbers, which switch back to unit health.
    /// </summary>
    public void RemoveDropPod(bool isDestroyed = false)
    {
        RemoveBuffedTrait(DefinedTrait.dropPod);
        RemoveTrait(DefinedTrait.dropPod);
        StartCoroutine(cardUI.RemoveStatusAnim(DefinedTrait.dropPod, (isDestroyed) ? 1 : 0));
		UpdateFigures();
    }

	/// <summary>
	/// Restores health to the survivor value, capped by max health: survivor 2 with max 5 gives 2,
	/// and survivor 7 with max 5 gives 5. The trait is then used up and shown.
	/// </summary>
	public void UseSurvivor(){
		currentHealth = System.Math.Min(currentSurvivor, currentMaxHealth);
		RemoveBuffedTrait(DefinedTrait.survivor);
		RemoveTrait(DefinedTrait.survivor);
		HighlightIcon(DefinedTrait.survivor);
		PlayTriggerAnim(manager.battleAnims.survivorAnim);
		manager.PlaySound(BattleSounds.ActivateSurvivor);
		survivorSpent = true;
		UpdateFigures();
	}

	void TriggerSacrifice(){
		CustomDebug.Log(cardName + " trigger sacrifice");
		PlayTriggerAnim(manager.battleAnims.sacrificeAnim);
		manager.PlaySound(BattleSounds.ActivateSacrifice);
		rawCardData.OnTrigger(AbilityTrigger.Sacrifice, manager, this, this, this);
	}

	/// <summary>
	/// A broken drop pod is removed and the check stops there, even if health is also 0. Cards with
	/// health left or not on the board are ignored. Survivor saves the unit, firing sacrifice first
	/// if it died attacking. Otherwise the unit is marked dying and backlash and death actions are
	/// queued at their priorities.
	/// </summary>
	void CheckIfDead(UnitDeathType deathType, DamageInfo damageInfo = null){
        if (currentDropPod && IsInPlay() && currentDropPodHealth <= 0)
        {
            CustomDebug.Log("Destroyed drop pod for " + cardName);
            RemoveDropPod(true);
            return;
        }
        if (currentHealth > 0)
        {
            return;
        }
        if (!IsInPlay())
        {
            CustomDebug.LogWarning("Trying to CheckIfDead while not in play for " + cardName);
            return;
        }
        if (currentSurvivor > 0)
        {
			if(currentSacrifice && deathType == UnitDeathType.combatAttacker){
				TriggerSacrifice();
			}
			CustomDebug.LogWarning("Activating survivor "  + currentSurvivor + " for " + cardName);
			UseSurvivor();
			return;
        }

        cardState = CardStateOptions.waitingToDie;
		cardUI.canAttackAnim.gameObject.SetActive(false);
		cardUI.ActivateAbilityAnim(false);
		BattleAction newBacklashAction = new BattleAction();
		newBacklashAction.actionType = BattleActionType.backLash;
		newBacklashAction.targetCard = this;
		newBacklashAction.deathType = deathType;
		if(damageInfo != null){newBacklashAction.actingCard = damageInfo.actingCard;}
		manager.AddAutoActionToQueue(newBacklashAction, manager.globalVars.backLashPriority);

		BattleAction newAction = new BattleAction();
		newAction.actionType = BattleActionType.minionDeath;
		newAction.targetCard = this;
		if(damageInfo != null){newAction.actingCard = damageInfo.actingCard;}
		manager.AddAutoActionToQueue(newAction, manager.globalVars.deathPriority);
	}

	/// <summary>
	/// Marks a board unit as dying without any checks, and refuses if it is not in play.
	/// </summary>
	public void SetAsUnitDestroyed(){
		if(!IsInPlay()){
			CustomDebug.LogWarning("Can't SetAsUnitDestroyed " + cardName + " because state is " + cardState);
			return;
		}
		cardState = CardStateOptions.waitingToDie;
	}

	public void SetAsUnitTransforming(){
		CustomDebug.Log("SetAsUnitTransforming " + cardName);
		if(!IsInPlay()){
			CustomDebug.LogError("Can't SetAsUnitTransforming " + cardName + " because state is " + cardState);
			return;
		}
		if(cardState == CardStateOptions.inPlayAttacking){
			CustomDebug.LogWarning("SetAsUnitTransforming unit that is " + cardState);
		}
		cardState = CardStateOptions.inPlayTransforming;
	}

	/// <summary>
	/// The return value tells the caller whether a sacrifice or backlash effect played. A dead hero
	/// ends the battle through the manager. For another card's death, this card drops the effects
	/// the dead card gave it, and fires BattleHonour if it killed a defender in combat and is not
	/// dying itself.
	/// </summary>
	public bool ResolveDeadCard(CardScript actingCard, CardScript deadCard, UnitDeathType deathType){
		bool hasBacklashAnim = false;
		if(deadCard == this && cardType == CardTypeOptions.Hero){
			manager.DeadHero(isPlayer, BattleResult.BattleVictory);
			return hasBacklashAnim;
		}
		rawCardData.OnMinionDeath(manager, this, actingCard, deadCard, deathType);
		if(deadCard == this){
			if(currentSacrifice && deathType == UnitDeathType.combatAttacker){
				TriggerSacrifice();
				hasBacklashAnim = true;
			}
			if(currentBacklash){
				if(manager.battleAnims.backlashAnim != null && !GameStaticData.disableParticles){
					Instantiate(manager.battleAnims.backlashAnim, cardUI.cardImage.transform.position, Quaternion.identity);
				}
				manager.PlaySound(BattleSounds.ActivateBacklash);
				hasBacklashAnim = true;
			}
			return hasBacklashAnim;
		}
		RemoveExtrinsicEffectsFrom(deadCard);
		if(actingCard == this && deathType == UnitDeathType.combatDefender && cardState != CardStateOptions.waitingToDie){
			rawCardData.OnTrigger(AbilityTrigger.BattleHonour, manager, this, actingCard, deadCard);
		}
		return hasBacklashAnim;
	}

    public void ReactToCardCreated(CardScript createdCard)
    {
        rawCardData.OnTrigger(AbilityTrigger.CardCreatedInHand, manager, this, createdCard);
    }

    /// <summary>
    /// Removing this card hides it and disables its collider. Another card's removal is handled
    /// like that card being jammed.
    /// </summary>
    public void RemoveFromGameCard(CardScript removedCard){
		if(removedCard == this){
			cardState = CardStateOptions.removedFromGame;
			SetColliderNotInHand();
			StopAnimsInPlay();
			cardUI.SetObjectVisibility(CardStateOptions.removedFromGame);
		}
		else{
            ReactToUnitJammed(removedCard);
		}
	}

	/// <summary>
	/// Passes this card as the source only on the summon update. A trigger-once ability is turned
	/// off after the first update that reports it fired.
	/// </summary>
	public void UpdateWhileInPlay(bool unitJustSummoned = false){
		if(unitJustSummoned){
			rawCardData.UpdateWhileInPlay(manager, this, this);
		}
		else{
			rawCardData.UpdateWhileInPlay(manager, this, null);
		}
		if(triggeredAbility){
			bool triggerOnce = rawCardData.UpdateTriggerOnce(manager, this);
			if(triggerOnce){
				CustomDebug.Log("Triggering once-only ability " + cardName);
				triggeredAbility = false;
			}
		}
	}

	/// <summary>
	/// Queues removal, at priority 2, of the extrinsic effects on this card that this card itself
	/// created.
	/// </summary>
	public void RemoveOwnExtrinsicEffects(){
		for(int i=0; i < activeEffects.Count; i++){
			if(activeEffects[i].extrinsic || activeEffects[i].extrinsicVariable){
				if(activeEffects[i].enchantingCard == this){
					SendRemoveEffect(activeEffects[i], 2);
				}
			}
		}
	}

	/// <summary>
	/// Unstunnable units drop a stun as soon as it is checked.
	/// </summary>
	public void CheckStun(){
		if(stunned && currentUnstunnable){
			RemoveTrait(DefinedTrait.stunned);
		}
	}

	void AfterDamageAnim(){
		damageAnimFlag = false;
	}

	/// <summary>
	/// Heroes can pass skipDeathSound, while MinionDeath refuses heroes. Both run UnitDeath.
	/// </summary>
	public IEnumerator WarlordDeath(bool skipDeathSound ){
		yield return StartCoroutine(UnitDeath(skipDeathSound));
	}

	public IEnumerator MinionDeath(){
		if(cardType == CardTypeOptions.Hero){
			CustomDebug.LogWarning("Trying to MinionDeath warlord " + cardName);
			yield break;
		}
		yield return StartCoroutine(UnitDeath());
	}

	/// <summary>
	/// Runs only from the waitingToDie state set by CheckIfDead or SetAsUnitDestroyed, and moves
	/// the card to the cemetery state at once so it cannot run twice. A custom death sound adds a
	/// shake and a wait, then the death effect plays, the unit shrinks to 0.01 and it goes to the
	/// cemetery.
	/// </summary>
	public IEnumerator UnitDeath(bool skipDeathSound = false){
		if(cardState != CardStateOptions.waitingToDie){
			CustomDebug.LogWarning("Trying to MinionDeath " + cardName + " but state = " + cardState);
			yield break;
		}
		cardState = CardStateOptions.inCemetery;
		animFlag = true;
		GameObject deathAnim = (cardType == CardTypeOptions.Hero) ? manager.battleAnims.warlordDeathAnim : manager.battleAnims.minionDeathAnim;
		SoundAsset customDeathSound = rawCardData.GetDeathSound();
		if(!skipDeathSound && customDeathSound != null && customDeathSound.clip != null){
			manager.PlaySoundAsset(customDeathSound);
			float shakeDuration = (cardType == CardTypeOptions.Hero) ? manager.globalVars.deathTimeWarlordDuration : manager.globalVars.deathTimeMinionDuration;
			transform.DOShakePosition(shakeDuration, new Vector3(0.3f, 0.05f, 0), 10, 90, false, true);
		    yield return new WaitForSeconds(manager.globalVars.deathTimeWarlordDuration);
		}
		if(deathAnim != null && !GameStaticData.disableParticles){
			Instantiate(deathAnim, cardImage.transform.position, Quaternion.identity);
			manager.PlaySound((cardType == CardTypeOptions.Hero) ? BattleSounds.MinionAnnialatedWarlord : BattleSounds.MinionAnnialatedMinion);
		}
		transform.DOScale(Vector3.one * 0.01f, manager.globalVars.minionDeathTime).SetEase(Ease.InOutBack).OnComplete(FinishedAnim);
		StopAnimsInPlay();
		while(animFlag){
			yield return delay;
		}
		GoToCemetery();
	}

	/// <summary>
	/// Characters are reset to their printed state, which also reactivates the object, before the
	/// manager takes the card.
	/// </summary>
	void GoToCemetery(){
		cardState = CardStateOptions.inCemetery;
		if(IsCharacter()){
			ResetToValuesInHand();
		}
		manager.AddToCemetery(this);
	}

	/// <summary>
	/// Places the card at the cemetery point, draws later arrivals above earlier ones by index, and
	/// grows it to cemetery scale.
	/// </summary>
	public void SetAsCemetery(int indexInCemetery){
		transform.position = manager.globalVars.cardInCemeteryPos;
		cardUI.SetSortingLayer("Elements");
		cardUI.SetSortingOrder(indexInCemetery);
		cardUI.SetObjectVisibility(cardState);
		SetColliderNotInHand();
		transform.DOScale(Vector3.one * manager.globalVars.cardInCemeteryScale, manager.globalVars.growInCemeteryTime).SetEase(Ease.OutCubic);
	}

	/// <summary>
	/// Called at the end of either side's turn. It cancels a half-started attack, turns off lights
	/// and ability hints, queues end-of-turn effect removals at priority 3 and fires TurnEnd. A
	/// poisoned unit is destroyed at the end of its owner's turn, credited to the card behind the
	/// last poison effect found. The attack count is then reset.
	/// </summary>
	public void OnTurnEnd(bool playerTurn){
		if(cardState == CardStateOptions.inPlayAttacking){
            StartCoroutine(CancelAttack());
		}
		minionLight.gameObject.SetActive(false);
		cardUI.canAttackAnim.gameObject.SetActive(false);
		cardUI.ActivateAbilityAnim(false);

		//End of turn until effects
		for(int i=0; i < activeEffects.Count; i++){
			if(activeEffects[i].untilEndOfTurn){
                SendRemoveEffect(activeEffects[i], 3);
			}
		}
		rawCardData.OnTrigger(AbilityTrigger.TurnEnd, manager, this, this);
		if(currentPoisoned && playerTurn == isPlayer){
			CardScript enchantingCard = null;
			for(int i=0; i < activeEffects.Count; i++){
				if(activeEffects[i].buffType == BuffType.addTrait && activeEffects[i].trait == DefinedTrait.poisoned){
					enchantingCard = activeEffects[i].enchantingCard;
				}
			}
			manager.DestroyUnit(enchantingCard, this, 1, UnitDeathType.poison, false);
		}
		attacksThisTurn = 0;
	}

	/// <summary>
	/// Icon traits play their status animation and wait for it. Traits without a status display do
	/// nothing. Unlisted traits clear animFlag so the final wait loop cannot hang.
	/// </summary>
	public IEnumerator ActivateTraitAnim(DefinedTrait trait, bool playSound = true){
		switch(trait){
		//Icon traits
		case DefinedTrait.covert:
		case DefinedTrait.stealth:
		case DefinedTrait.fast:
		case DefinedTrait.cantAttack:
		case DefinedTrait.tainted:
		case DefinedTrait.frontLine:
		case DefinedTrait.unstoppable:
		case DefinedTrait.flying:
		case DefinedTrait.poisoned:
		case DefinedTrait.growth:
		case DefinedTrait.bloodThirst:
		case DefinedTrait.dropPod:
		case DefinedTrait.shield:
		case DefinedTrait.invulnerable:
		case DefinedTrait.berzerk:
		case DefinedTrait.maintenance:
		case DefinedTrait.poisonous:
		case DefinedTrait.survivor:
		case DefinedTrait.sentenced:
			yield return	StartCoroutine(cardUI.DisplayStatusAnim(trait, playSound));
			break;
		//No status  traits
		case DefinedTrait.sneak: case DefinedTrait.syphon: case DefinedTrait.coward:
		case DefinedTrait.backlash: case DefinedTrait.unstunnable: case DefinedTrait.cleave:
			break;
		default:
			animFlag = false;
			break;
		}
		while(animFlag){
			yield return delay;
		}
	}

	//Showing buffed traits triggered
	public void ActivateIconAnim(AbilityTrigger trigger){
		switch(trigger){
		case AbilityTrigger.Rage:
			PlayTriggerAnim(manager.battleAnims.rageAnim);
			manager.PlaySound(BattleSounds.ActivateRage);
			cardUI.HighlightIcon(DefinedTrait.rage);
			break;
		case AbilityTrigger.BattleHonour:
			PlayTriggerAnim(manager.battleAnims.battleHonourAnim);
			manager.PlaySound(BattleSounds.ActivateBattleHonour);
			cardUI.HighlightIcon(DefinedTrait.battleHonour);
			break;
		case AbilityTrigger.Perfection:
			if(cardType == CardTypeOptions.Minion){
				PlayTriggerAnim(manager.battleAnims.perfectionAnim);
			}
			else{
				manager.GetHero(isPlayer).PlayTriggerAnim(manager.battleAnims.perfectionAnim);
			}
			manager.PlaySound(BattleSounds.ActivatePerfection);
			break;
		case AbilityTrigger.Relentless:
			PlayTriggerAnim(manager.battleAnims.relentlessAnim);
			manager.PlaySound(BattleSounds.ActivateRelentless);
			cardUI.HighlightIcon(DefinedTrait.relentless);
			break;
		case AbilityTrigger.Sacrifice:
			PlayTriggerAnim(manager.battleAnims.sacrificeAnim);
			manager.PlaySound(BattleSounds.ActivateSacrifice);
			cardUI.HighlightIcon(DefinedTrait.sacrifice);
			break;
		default:
			CustomDebug.Log("ActivateIconAnim undefined for trigger " + trigger);
			break;
		}
	}

	public void HighlightAbility(){
		cardUI.HighlightAbility();
	}

	public ActiveAbility GetActiveAbility(){
		return rawCardData.activeAbility;
	}

	/// <summary>
	/// An unloaded ability that needs loading is targeted only if its loading logic is. Otherwise
	/// the ability's own setting decides.
	/// </summary>
	public bool IsActiveAbilityTargeted(){
		if(rawCardData.activeAbility.needsLoading && !activeAbilityLoaded){
			if(rawCardData.activeAbility.loadingAbilityLogic != null && rawCardData.activeAbility.loadingAbilityLogic.targeted){
				return true;
			}
			return false;
		}
		else{
			return rawCardData.activeAbility.targeted;
		}
	}

	/// <summary>
	/// Picks the description variant for the ability's state: no suffix, the load text or the
	/// effect text.
	/// </summary>
	public string GetCurrentLocalizedAbilityDescription(){
		if(!rawCardData.activeAbility.needsLoading){
			return rawCardData.GetLocalizedAbilityDesc("");
		}
		else if(activeAbilityLoaded){
			return rawCardData.GetLocalizedAbilityDesc("-effect");
		}
		else{
			return rawCardData.GetLocalizedAbilityDesc("-load");
		}
	}

	/// <summary>
	/// The effect is parented to the card so it follows the unit. It returns false when nothing was
	/// spawned, which callers use to skip waits.
	/// </summary>
	public bool PlayTriggerAnim(GameObject animPrefab){
		if(animPrefab == null){
			CustomDebug.LogWarning("Trying to PlayTriggerAnim with null prefab");
			return false;
		}
		if(GameStaticData.disableParticles){
			return false;
		}
		GameObject newAnim = Instantiate(animPrefab, cardUI.cardImage.transform.position, Quaternion.identity);
		newAnim.transform.SetParent(transform);
		return true;
	}

	/// <summary>
	/// Refreshes all numbers and icons. For unit types, any stat change that leaves health at 0
	/// queues death through CheckIfDead.
	/// </summary>
	public void UpdateFigures(){
		UpdateHealthText();
		UpdateAttackText();
		UpdateCostText();
		UpdateTraitIcons();
		if(SupportMethods.IsUnitType(cardType)){
			CheckIfDead(UnitDeathType.undefined);
		}
	}

	/// <summary>
	/// Highlights a unit as a valid target with the target colour, optionally enlarged. Hiding
	/// restores the board scale from the manager.
	/// </summary>
	public void ShowAsPotentialTarget(bool showY, bool changeSize){
        Vector3 baseSize = manager.GetUnitSizeInPlay(cardType, isPlayer);
        if (showY && !showingAsPotentialTargetFlag){
			showingAsPotentialTargetFlag = true;
			minionLight.color = manager.cardSprites.validTargetColor;
			minionLight.gameObject.SetActive(true);
			if(changeSize){
				transform.DOScale(baseSize * manager.globalVars.portentialTargetMinionSizeIncrease, manager.globalVars.attackStepTime);
			}
		}
		else{
			showingAsPotentialTargetFlag = false;
			minionLight.gameObject.SetActive(false);
			if(changeSize){
                transform.DOScale(baseSize, manager.globalVars.attackStepTime);
            }
        }
	}

	/// <summary>
	/// Does nothing for non-positive heals or corrupt units. The heal is capped at the missing
	/// health: max 5, current 3, heal 4 gives +2. The "+2" text grows and shrinks over 1.4 seconds,
	/// and full-damage auto-heals add a particle.
	/// </summary>
	public IEnumerator Heal(CardScript actingCard, HealInfo healInfo){
		if(healInfo.healValue <= 0){
			CustomDebug.Log("Tried to heal with negative value " + healInfo.healValue);
			yield break;
		}

		if(currentCorrupt){
			CustomDebug.Log("Tried to heal corrupt unit " + cardName);
			yield break;
		}

		int actuallyHealedAmount = Mathf.Min(currentMaxHealth - currentHealth, healInfo.healValue);
		currentHealth += actuallyHealedAmount;
		if(actuallyHealedAmount > 0){
			CustomDebug.Log("Starting heal anim; healed amount = " + actuallyHealedAmount);
			animFlag = true;
			manager.PlaySound((healInfo.healType == HealType.Syphon) ? BattleSounds.ActivateSyphon : BattleSounds.HealDamage);
			healText.gameObject.SetActive(true);
			healText.text = "+" + actuallyHealedAmount;
			healText.transform.localScale = Vector3.one * 0.05f;
			healText.transform.DOScale(Vector3.one, 0.7f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad).OnComplete(FinishedAnim);
			if(healInfo.healType == HealType.autoHealFullDamage){
				Instantiate(manager.battleAnims.healAnim, cardImage.transform.position, Quaternion.identity);
			}
			while(animFlag){
				yield return delay;
			}
			healText.gameObject.SetActive(false);
		}

		if(pendingHealing != null){
			pendingHealing.Clear();
		}
		UpdateHealthText();
		yield return null;
	}

	/// <summary>
	/// Drops this card's own stat effects that change attack, so the new base is not buffed again,
	/// then sets the base attack.
	/// </summary>
	public void ChangeBaseAttack(int newAttack){
		for(int i=activeEffects.Count - 1; i >= 0; i--){
			if(activeEffects[i].extrinsic == false && activeEffects[i].buffType == BuffType.addStats && activeEffects[i].attackChange != 0){
				activeEffects.RemoveAt(i);
			}
		}
		currentBaseAttack = newAttack;
		UpdateAttackText();
	}

	/// <summary>
	/// Drops own stat effects that change health. Effects that also change attack keep only their
	/// attack part. Current health is then healed to the new max or clamped: health 4 with a new
	/// max of 3 gives 3.
	/// </summary>
	public void ChangeMaxHealth(int newHealth, bool healToMax = false){
		//Newhealth is intended to reset base heors health - remove all status without healthChange
		for(int i=activeEffects.Count - 1; i >= 0; i--){
			if(activeEffects[i].extrinsic == false && activeEffects[i].buffType == BuffType.addStats && activeEffects[i].healthChange != 0){
				if(activeEffects[i].attackChange == 0){
					activeEffects.RemoveAt(i);
				}
				else{
					activeEffects[i].healthChange = 0;
				}
			}
		}
		currentMaxHealth = newHealth;
		currentHealth = (healToMax) ? currentMaxHealth : Mathf.Min(currentHealth, currentMaxHealth);
		UpdateHealthText();
	}

	/// <summary>
	/// Refuses dead or removed cards. Extrinsic effects from a jammed source, or from a minion no
	/// longer in play, are ignored. A repeated extrinsic effect from the same source is ignored,
	/// unless it is a variable one that differs, which replaces the old one.
	/// </summary>
	public IEnumerator AddEffect(CardEffect newEffect){
		if(cardState == CardStateOptions.inCemetery || cardState == CardStateOptions.waitingToDie || cardState == CardStateOptions.removedFromGame){
			CustomDebug.LogWarning("Trying to AddEffect to " + cardName + " which is in state " + cardState);
			yield break;
		}
		if(newEffect.enchantingCard.jammed && newEffect.extrinsic){
			yield break;
		}
		if(newEffect.extrinsic){
			if(ContainsExtrinsicEffectFrom(newEffect.enchantingCard) && newEffect.buffType != BuffType.removeExtrinsic){
				if(newEffect.extrinsicVariable){
					CardEffect originalEffect = GetExtrinsicEffectFrom(newEffect.enchantingCard);
					if(originalEffect != null && originalEffect.IsSameEffect(newEffect)){
						yield break;
					}
					else{
						RemoveExtrinsicEffectsFrom(newEffect.enchantingCard);
					}
				}
				else{
					yield break;
				}
			}
			if(newEffect.enchantingCard.cardType == CardTypeOptions.Minion && !newEffect.enchantingCard.IsInPlay()){
				CustomDebug.LogWarning("Trying to AddEffect to " + cardName + " from card no longer in play" + newEffect.enchantingCard.cardName);
				yield break;
			}
		}
		// Merges with an existing effect of the same type from the same source and timing, unless
		// the new one does not stack or the old one is a mark. Positive health raises max and
		// current health, and negative health lowers max and clamps current: 3 of 5 with +2
		// becomes 5 of 7.
		switch(newEffect.buffType){
		case BuffType.addStats:	case BuffType.changeCost: case BuffType.changeAbilityCost: 
			bool findExistingEffect = false;
			for(int i=0; i < activeEffects.Count; i++){
				if(	activeEffects[i].enchantingCard != null && 
					activeEffects[i].enchantingCard == newEffect.enchantingCard &&
					activeEffects[i].buffType == newEffect.buffType &&
					activeEffects[i].markOfChaosType == MarkOfChaosType.none &&
					!newEffect.doNotStack &&
                    newEffect.SameTimingAsEffect(activeEffects[i]))
				{
					findExistingEffect = true;
					activeEffects[i].attackChange += newEffect.attackChange;
					activeEffects[i].healthChange += newEffect.healthChange;
                    activeEffects[i].costChange += newEffect.costChange;
				}
			}
			if(!findExistingEffect){
				activeEffects.Add(newEffect);
			}
			if(newEffect.healthChange != 0){
				currentMaxHealth += newEffect.healthChange;
				if(newEffect.healthChange > 0){
					currentHealth += newEffect.healthChange;
				}
				else{
					currentHealth = Mathf.Min(currentHealth, currentMaxHealth);
				}
			}
			UpdateFigures();
			break;
		// Cancels any removeTrait for the same trait. A non-extrinsic repeat counts as already
		// present, except cleave, survivor and sentenced from the same source, which add their
		// values. Stealth, fast, flank, drop pod and survivor also update their live state.
		case BuffType.addTrait: 
			bool findExistingTraitEffect = false;
			for(int i=activeEffects.Count - 1; i >= 0; i--){
				if(activeEffects[i].buffType == BuffType.removeTrait && activeEffects[i].trait == newEffect.trait){
					RemoveEffect(activeEffects[i]);
				}
				else if(activeEffects[i].buffType == BuffType.addTrait && activeEffects[i].trait == newEffect.trait &&
						!activeEffects[i].extrinsic && !newEffect.extrinsic){
					switch(newEffect.trait){
					case DefinedTrait.cleave:
					case DefinedTrait.survivor:
					case DefinedTrait.sentenced:
						if(activeEffects[i].enchantingCard == newEffect.enchantingCard){
							activeEffects[i].attackChange += newEffect.attackChange;
							activeEffects[i].healthChange += newEffect.healthChange;
							activeEffects[i].costChange += newEffect.costChange;
							findExistingTraitEffect = true;
						}
						break;
					default:
						findExistingTraitEffect = true;
						break;
					}
				}
			}
            if (!findExistingTraitEffect) {
                activeEffects.Add(newEffect);
            }
            if(newEffect.trait == DefinedTrait.stealth){
				stealth = true;
			}
            if(newEffect.trait == DefinedTrait.fast){
				summonSickness = SummonSickness.noSickness;
				cardUI.StopSummonSicknessAnim();
            }
            if(newEffect.trait == DefinedTrait.flank && hasSummonSickness){
				summonSickness = SummonSickness.flankSickness;
				cardUI.StopSummonSicknessAnim();
            }
            if(newEffect.trait == DefinedTrait.dropPod){
				currentDropPodHealth = GameStaticData.dropPodMaxHealth;
				UpdateFigures();
            }
            if (newEffect.trait == DefinedTrait.survivor)
            {
                survivorSpent = false;
            }
            UpdateTraitIcons();
			if(IsInPlay()){
				StartCoroutine(ActivateTraitAnim(newEffect.trait));
			}
			break;
		// Recorded as an effect and applied by clearing both the granted and the base trait.
		case BuffType.removeTrait:
			activeEffects.Add(newEffect);
			RemoveBuffedTrait(newEffect.trait);
			RemoveTrait(newEffect.trait);
			UpdateTraitIcons();
			break;
		// Replaces any earlier set-health effect, sets max health to the new value and heals to
		// full.
		case BuffType.setHealth:
			for(int i=0; i < activeEffects.Count; i++){
                if (activeEffects[i].buffType == BuffType.setHealth)
                {
                    RemoveEffect(activeEffects[i]);  //You wont set health more than once
                }
            }
			ChangeMaxHealth(newEffect.healthChange, true);
			activeEffects.Add(newEffect);
			UpdateFigures();
			break;
		case BuffType.swapStats:
			// Stats cannot be swapped on heroes; the request is only logged.
			if(cardType == CardTypeOptions.Hero){
				CustomDebug.LogError("Trying to swapStats of warlord. Player " + manager.playerData.playerName + ", enemy " + manager.matchData.opponentId);
				break;
			}
			int intrinsicHealth = currentIntrinsicHealth;
			int intrinsicAttack = currentIntrinsicAttack;
			for(int i=0; i < activeEffects.Count; i++){
				if(activeEffects[i].buffType == BuffType.addStats && activeEffects[i].extrinsic){
					intrinsicAttack += activeEffects[i].healthChange;
				}
			}
			ChangeBaseAttack(intrinsicHealth);
			ChangeMaxHealth(intrinsicAttack);
			currentHealth = intrinsicAttack;
			activeEffects.Add(newEffect);
			UpdateFigures();
			break;
		// A race change removes every extrinsic effect and any earlier race change before taking
		// effect.
		case BuffType.changeRace:
            for (int i = activeEffects.Count - 1; i >= 0; i--)
            {
                if (activeEffects[i].extrinsic || activeEffects[i].buffType == BuffType.changeRace)
                {
                    RemoveEffect(activeEffects[i]);
                }
            }
            activeEffects.Add(newEffect);
			break;
		// With only one mark left to roll, the demon transformation fires instead. Otherwise a
		// random unused mark is chosen, using GetRandomInt(0, count) as the list index, and its
		// enchantment fires.
		case BuffType.markOfChaos:
			List<MarkOfChaosType> possibleRolls = GetAvailableMarksOfChaos();
			if(possibleRolls.Count == 1){
				manager.PlaySound(BattleSounds.ActivateMarkTransform);
				manager.enchantments.demonTransformation.TriggerEnchantment(manager, this, this);
			}
			else{
				MarkOfChaosType randomMark = possibleRolls[manager.GetRandomInt(0, possibleRolls.Count)];
				RawCardScript markEnch = manager.enchantments.markOfKhorne;
				switch(randomMark){
				case MarkOfChaosType.Khorne:
					markEnch = manager.enchantments.markOfKhorne;
					break;
				case MarkOfChaosType.Nurgle:
					markEnch = manager.enchantments.markOfNurgle;
					break;
				case MarkOfChaosType.Slaanesh:
					markEnch = manager.enchantments.markOfSlaanesh;
					break;
				case MarkOfChaosType.Tzeentch:
					markEnch = manager.enchantments.markOfTzeentch;
					break;
				}
				markEnch.TriggerEnchantment(manager, this, this);
			}
            break;
		case BuffType.removeExtrinsic:
			RemoveExtrinsicEffectsFrom(newEffect.enchantingCard);
            break;
        case BuffType.enchantment:
            if (newEffect.enchantment == null)
            {
                CustomDebug.LogWarning("No enchantment defined");
                yield break;
            }
            if (activeEnchantments == null)
            {
                activeEnchantments = new List<RawCardScript>();
            }
            activeEnchantments.Add(newEffect.enchantment);
            activeEffects.Add(newEffect);
            UpdateTraitIcons();
            break;
		default:
			CustomDebug.LogWarning("No implementation for buffType " + newEffect.buffType);
			break;
		}
		yield return null;
	}

	/// <summary>
	/// Walks the list backwards so removing an entry does not skip the next one.
	/// </summary>
	public void RemoveExtrinsicEffectsFrom(CardScript enchantingCard){
		for(int i=activeEffects.Count - 1; i >= 0; i--){
			if(activeEffects[i].extrinsic){
				if(	activeEffects[i].enchantingCard != null && 
					activeEffects[i].enchantingCard == enchantingCard){
					RemoveEffect(activeEffects[i]);
				}
			}
		}
	}
	//This is for when a new warlord comes in
	public void RemoveAllExtrinsicEffects(){
		for(int i=activeEffects.Count - 1; i >=0; i--){
			if(activeEffects[i].extrinsic){
				RemoveEffect(activeEffects[i]);
			}
		}
	}

	/// <summary>
	/// Every mark type except none that the card does not already have.
	/// </summary>
	public List<MarkOfChaosType> GetAvailableMarksOfChaos(){
		List<MarkOfChaosType> activeMarks = GetMarksOfChaos();
		List<MarkOfChaosType> possibleRolls = new List<MarkOfChaosType>();
		foreach (MarkOfChaosType markType in System.Enum.GetValues(typeof(MarkOfChaosType))){
			if(markType != MarkOfChaosType.none){
				if(activeMarks.Contains(markType) == false){
					possibleRolls.Add(markType);
				}
			}
		}
		CustomDebug.Log("GetAvailableMarksOfChaos for " + cardName + ": " + possibleRolls.Count);
		return possibleRolls;
	}

	/// <summary>
	/// Counts mark effects, and returns 0 for a missing or empty list.
	/// </summary>
	public int GetNumberOfMarksOfChaos(){
		if(activeEffects == null || activeEffects.Count == 0){
			return 0;
		}
		int count = 0;
		for(int i=0; i < activeEffects.Count; i++){
			if(activeEffects[i].buffType == BuffType.markOfChaos){
				count ++;
			}
		}
		return count;
	}

	/// <summary>
	/// Permanent buffs are never removed. Removing a stat effect lowers max health by its health
	/// change and clamps current health: 6 of 7 losing +2 becomes 5 of 5. Removing stealth plays
	/// the break sound, and removing a swap restores the printed stats.
	/// </summary>
	public void RemoveEffect(CardEffect removedEffect){
		CustomDebug.Log("Removing effect from " + removedEffect.enchantingCard.cardName + " for " + cardName + ", status " + cardState + ", permanentBuff " + removedEffect.permanentBuff);
		if(removedEffect.permanentBuff){
			CustomDebug.Log("Cancel emoving effect because it's permanentBuff " + removedEffect.permanentBuff);
			return;
		}
		activeEffects.Remove(removedEffect);
		switch(removedEffect.buffType){
		case BuffType.addStats:
			if(removedEffect.buffType == BuffType.addStats && removedEffect.healthChange != 0){
				currentMaxHealth -= removedEffect.healthChange;
				currentHealth = Mathf.Min(currentHealth, currentMaxHealth);
			}
			UpdateFigures();
			break;
		case BuffType.addTrait:
			if(removedEffect.buffType == BuffType.addTrait && removedEffect.trait == DefinedTrait.stealth){
				manager.PlaySound(BattleSounds.BreakStealth);
				stealth = false;
			}
			UpdateTraitIcons();
			break;
		case BuffType.changeCost: case BuffType.changeAbilityCost:
			UpdateFigures();
			break;
		case BuffType.swapStats:
			ChangeBaseAttack(rawCardData.attack);
			ChangeMaxHealth(rawCardData.maxHealth, false);
			currentHealth = Mathf.Min(currentHealth, rawCardData.maxHealth);
			UpdateFigures();
			break;
        case BuffType.enchantment:
            if(removedEffect.enchantment != null && activeEnchantments.Contains(removedEffect.enchantment))
            {
                activeEnchantments.Remove(removedEffect.enchantment);
            }
            break;
        case BuffType.changeRace: case BuffType.setHealth:
			break;
		}
	}

	/// <summary>
	/// Removes only this card's own effects that grant the trait. Extrinsic grants are left for
	/// their source to remove.
	/// </summary>
	public void RemoveBuffedTrait(DefinedTrait removedTrait){
		for(int i=activeEffects.Count - 1; i >= 0; i--){
			if(activeEffects[i].buffType == BuffType.addTrait && !activeEffects[i].extrinsic && activeEffects[i].trait == removedTrait){
				RemoveEffect(activeEffects[i]);
			}
		}	
	}

	/// <summary>
	/// Clears only the base flag. Counter traits such as cleave, maintenance and survivor are set
	/// to 0, and sentenced and unlisted traits do nothing. Callers usually pair this with
	/// RemoveBuffedTrait to clear granted copies too.
	/// </summary>
	public void RemoveTrait(DefinedTrait newTrait){
        switch (newTrait) 
        {
		case DefinedTrait.syphon:
			syphon = false;
			break;
		case DefinedTrait.covert: 
			covert = false;
			break;
		case DefinedTrait.coward: 
			coward = false;
			break;
		case DefinedTrait.sneak: 
			sneak = false;
			break;
		case DefinedTrait.stealth: 
			if(stealth){
				manager.PlaySound(BattleSounds.BreakStealth);
			}
			stealth = false;
			break;
		case DefinedTrait.cantAttack: 
			cantAttack = false;
			break;
		case DefinedTrait.tainted: 
			tainted = false;
			break;
		case DefinedTrait.frontLine: 
			frontLine = false;
			break;
		case DefinedTrait.unstoppable: 
			unstoppable = false;
			break;
		case DefinedTrait.flying: 
			flying = false;
			break;
		case DefinedTrait.poisoned: 
			poisoned = false;
			break;
		case DefinedTrait.stunned: 
			stunned = false;
			waitToMissStunnedTurn = false;
			break;
		case DefinedTrait.growth: 
			growth = false;
			break;
		case DefinedTrait.bloodThirst: 
			bloodThirst = false;
			break;
		case DefinedTrait.dropPod :
            dropPod = false;
            break;
        case DefinedTrait.shield:
            shield = false;
            break;
        case DefinedTrait.unstunnable: 
			unstunnable = false;
			break;
		case DefinedTrait.alwaysPerfection: 
			alwaysPerfection = false;
			break;
		case DefinedTrait.doubleRage: 
			doubleRage = false;
			break;
		case DefinedTrait.invulnerable: 
			invulnerable = false;
			break;
		case DefinedTrait.corrupt: 
			corrupt = false;
			break;
		case DefinedTrait.giantKiller: 
			giantKiller = false;
			break;
		case DefinedTrait.cleave: 
			cleave = 0;
			break;
		case DefinedTrait.berzerk: 
			berzerk = false;
			break;
		case DefinedTrait.maintenance: 
			maintenance = 0;
			break;
		case DefinedTrait.poisonous: 
			poisonous = false;
			break;
		case DefinedTrait.whileInPlayAbility: 
			whileInPlay = false;
			break;
        case DefinedTrait.survivor:
            survivor = 0;
            survivorSpent = false;
            break;
        case DefinedTrait.sentenced: 
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// A null source never matches.
	/// </summary>
	public bool ContainsExtrinsicEffectFrom(CardScript enchantingCard){
		if(enchantingCard == null){
			return false;
		}
		for(int i=0; i < activeEffects.Count; i++){
			if(activeEffects[i].extrinsic){
				if(	activeEffects[i].enchantingCard != null && 
						activeEffects[i].enchantingCard == enchantingCard){
						return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Matches by source and buff type only, regardless of values or traits.
	/// </summary>
	public bool AlreadyContainsEffect(CardEffect effect){
		if(effect.enchantingCard == null){
			return false;
		}	
		for(int i=0; i < activeEffects.Count; i++){
			if(	activeEffects[i].enchantingCard != null && effect.enchantingCard == activeEffects[i].enchantingCard && effect.buffType == activeEffects[i].buffType){
				return true;
			}
		}
		return false;
	}

    CardEffect GetExtrinsicEffectFrom(CardScript enchantingCard)
    {
        for(int i=0; i < activeEffects.Count; i++)
        {
            if(activeEffects[i].extrinsic)
            {
                if(activeEffects[i].enchantingCard != null && activeEffects[i].enchantingCard == enchantingCard)
                {
                    return activeEffects[i];
                }
            }
        }
        return null;
    }

	/// <summary>
	/// Clears status animations, then redraws the trait icons from the current traits.
	/// </summary>
	void UpdateTraitIcons(){
		cardUI.CleanStatusAnims(false);
		cardUI.UpdateTraitIcons();
	}

    /// <summary>
    /// When another card is jammed, the effects it gave this card are removed and while-in-play
    /// effects are recomputed. When this card is jammed, all its non-permanent effects, every trait
    /// and any stun are removed and it is marked jammed. Non-heroes also lose their active ability.
    /// </summary>
    public void ReactToUnitJammed(CardScript disenchantedCard)
    {
        if (disenchantedCard != this)
        {
            for (int i = activeEffects.Count - 1; i >= 0; i--)
            {
                if(activeEffects[i].extrinsic && activeEffects[i].enchantingCard == disenchantedCard)
                {
                    RemoveEffect(activeEffects[i]);
                }
            }
            UpdateWhileInPlay(false);
        }
        else //We are jamming it
        {
            for (int i = activeEffects.Count - 1; i >= 0; i--)
            {
                RemoveEffect(activeEffects[i]);
            }
            foreach (DefinedTrait newTrait in System.Enum.GetValues(typeof(DefinedTrait)))
            {
                RemoveTrait(newTrait);
            }
            stunned = false;
            waitToMissStunnedTurn = false;
            jammed = true;
            if (cardType != CardTypeOptions.Hero)
            {
                hasActiveAbility = false;
            }
            StopAnimsInPlay();
            UpdateTraitIcons();
            UpdateFigures();
            PlayTriggerAnim(manager.battleAnims.jamAnim);
            manager.PlaySound(BattleSounds.Jam);
            StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.jam, true));
        }
    }

	/// <summary>
	/// Tutorial toggles; showing again copies the value from the card data.
	/// </summary>
	public void HideWarlordActiveAbilityForTutorial(){
		hasActiveAbility = false;
	}

	public void ShowWarlordActiveAbilityForTutorial(){
		hasActiveAbility = rawCardData.hasActiveAbility;
	}

	/// <summary>
	/// Only units on the board can be stunned, and unstunnable units show a resist effect instead.
	/// A stun blocks acting at once and cancels a half-started attack. The wait flag makes it last
	/// through the owner's next turn, as traced in OnTurnStart.
	/// </summary>
	public IEnumerator Stun(bool isPlayerTurn){
		CustomDebug.Log(cardName + " received Stun call");
        if (cardType != CardTypeOptions.Minion && cardType != CardTypeOptions.Hero)
        {
            yield break;
        }
        if (!IsInPlay())
        {
            CustomDebug.Log(cardName + " can't get Stunned because it's no longer in play");
            yield break;
        }
		if(currentUnstunnable){
			CustomDebug.LogWarning("Stop Stunned because Unstunnable " + cardName);
			PlayTriggerAnim(manager.battleAnims.unstunnableAnim);
			manager.PlaySound(BattleSounds.ActivateUnstunnable);
            yield break;
		}
		stunned = true;
		waitToMissStunnedTurn = true;
		canAct = false;
		if(cardState == CardStateOptions.inPlayAttacking){
            StartCoroutine(CancelAttack());
        }
		CustomDebug.Log(cardName + " Stunned in player turn " + isPlayerTurn);
		if(IsInPlay()){
			yield return StartCoroutine(cardUI.DisplayStatusAnim(DefinedTrait.stunned, true));
		}
	}

	/// <summary>
	/// Gives a board unit a fresh action this turn by zeroing attacks and recomputing canAct for
	/// the current turn.
	/// </summary>
	public IEnumerator ResetActions(){
		CustomDebug.Log(cardName + " received ResetActions call");
        if (cardType != CardTypeOptions.Minion && cardType != CardTypeOptions.Hero) 
        {
			yield break;
        }
        if (!IsInPlay())
        {
            CustomDebug.LogWarning(cardName + " can't ResetActions because it's no longer in play");
            yield break;
        }
		attacksThisTurn = 0;
		ActivateMinion(manager.IsPlayerTurn());
    }

	/// <summary>
	/// Clears the base flag and granted stealth effects, then waits for the removal animation
	/// before refreshing icons.
	/// </summary>
	public IEnumerator RemoveStealth(){
		RemoveTrait(DefinedTrait.stealth);
		for(int i=0; i < activeEffects.Count; i++){
			if(activeEffects[i].buffType == BuffType.addTrait && activeEffects[i].trait == DefinedTrait.stealth){
				RemoveEffect(activeEffects[i]);
			}
		}
		yield return StartCoroutine(cardUI.RemoveStatusAnim(DefinedTrait.stealth, 0));
		UpdateTraitIcons();
	}

	/// <summary>
	/// The list is new but the CardEffect objects are shared, so changing one changes this card's
	/// effect.
	/// </summary>
	public List<CardEffect> GetCopyOfCardEffects(){
		List<CardEffect> cardEffects = new List<CardEffect>();
		cardEffects.AddRange(activeEffects);
		return cardEffects;
	}

	/// <summary>
	/// Figures are refreshed only if a cost effect was actually removed.
	/// </summary>
	public void RemoveCostEffects(){
		bool removedEffect = false;
		for(int i=activeEffects.Count - 1; i >= 0; i--){
			if(activeEffects[i].buffType == BuffType.changeCost){
				RemoveEffect(activeEffects[i]);
				removedEffect = true;
			}
		}
		if(removedEffect){
			UpdateFigures();
		}
	}

	#region Update figures
	/// <summary>
	/// On the board, drop pod health replaces unit health. Red means below max. Green means full
	/// with max above the printed value, for example 6 of 6 on a card printed with 5. Otherwise the
	/// normal font is used.
	/// </summary>
	void UpdateHealthText(){
        bool showDropPodHealth = (!IsInHand() && currentDropPod);
		int figureToUse = (showDropPodHealth)? currentDropPodHealth : currentHealth;
        int maxFigure = (showDropPodHealth) ? GameStaticData.dropPodMaxHealth : currentMaxHealth;
        healthText.fontMaterial = (figureToUse < maxFigure) ? manager.cardSprites.redFontMaterial : manager.cardSprites.attackHealthFontMaterial;
		if(figureToUse == maxFigure && !showDropPodHealth && currentMaxHealth > rawCardData.maxHealth){
			healthText.fontMaterial = manager.cardSprites.greenFontMaterial;
		}
        SetHealthText(figureToUse);
    }

	/// <summary>
	/// Green above base attack, red below, normal when equal or when a drop pod is on the board. In
	/// hand it shows currentAttack, and on the board currentCombatAttack.
	/// </summary>
	void UpdateAttackText(){
		if(currentAttack > currentBaseAttack){
			attackText.fontMaterial = manager.cardSprites.greenFontMaterial;
		}
		if(currentAttack == currentBaseAttack || (!IsInHand() && currentDropPod)){
			attackText.fontMaterial = manager.cardSprites.attackHealthFontMaterial;
		}
		if(currentAttack < currentBaseAttack){
			attackText.fontMaterial = manager.cardSprites.redFontMaterial;
		}
		if(IsInHand()){
			SetAttackText(currentAttack);
		}
		else{
			SetAttackText(currentCombatAttack);
		}
	}

	/// <summary>
	/// The cost holder sprite is chosen by comparing the printed mana cost with the current cost.
	/// </summary>
	void UpdateCostText(){
		cardUI.manaIcon.sprite = manager.cardSprites.GetCostHolderSprite(rawCardData.manaCost, currentCost);
		SetCostText(currentCost);
    }
    #endregion

	/// <summary>
	/// Each frame, it keeps minionLight in step with selection, shows the enlarged card after a
	/// 0.3-second hold, and puts back a lifted hand card when the player touches anything else.
	/// </summary>
	void Update(){
		if(selectedFlag && !displayingAbilityFlag && !minionLight.gameObject.activeSelf && manager.IsDuringBattle()){
			minionLight.color = manager.cardSprites.cardSelectedColor;
			minionLight.gameObject.SetActive(true);
		}
		if(!selectedFlag && !displayingAbilityFlag && !showingAsPotentialTargetFlag && minionLight.gameObject.activeSelf){
			minionLight.gameObject.SetActive(false);
		}
		if(inPlayClickFlag && Time.time - inPlayClickTime > 0.3f){
			displayingCardFlag = true;
			manager.DisplayCard(this, true);
			inPlayClickFlag = false;
		}
		if(cardState == CardStateOptions.inHandShowing && isPlayer && TouchInputManager.touchPressed && TouchInputManager.getLastObjectTouched != transform){
			StopShowingCardInHand();
		}
	}

	/// <summary>
	/// Compares with the number currently shown, so an unchanged value is not bumped again. The
	/// text must always hold an integer for int.Parse. Any running bump is killed and its scale
	/// reset before the up-and-back bump starts.
	/// </summary>
	void SetHealthText(int newHealth){
		if(newHealth == int.Parse(healthText.text)){
			return;
		}
		if(healthTween != null){
			healthTween.Kill();
			healthText.transform.localScale = Vector3.one;
		}
		healthText.text = newHealth.ToString();
		healthTween = healthText.transform.DOScale(manager.globalVars.cardTextBumpSize * Vector3.one, manager.globalVars.cardTextBumpTime).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad);
	}

	void SetAttackText(int newAttack){
		if(newAttack == int.Parse(attackText.text)){
			return;
		}
		if(attackTween != null){
			attackTween.Kill();
			attackText.transform.localScale = Vector3.one;
		}
		attackText.text = newAttack.ToString();
		attackTween = attackText.transform.DOScale(manager.globalVars.cardTextBumpSize * Vector3.one, manager.globalVars.cardTextBumpTime).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad);
	}

	void SetCostText(int newCost){
		if(newCost == int.Parse(costText.text)){
			return;
		}
		if(costTween != null){
			costTween.Kill();
			costText.transform.localScale = Vector3.one;
		}
		costText.text = newCost.ToString();
		costTween = costText.transform.DOScale(manager.globalVars.cardTextBumpSize * Vector3.one, manager.globalVars.cardTextBumpTime).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad);
	}

	/// <summary>
	/// On the board means idle, attacking or transforming. Dying units are excluded, and
	/// IsInPlayOrDying adds them.
	/// </summary>
	public bool IsInPlay(){
		return  cardState == CardStateOptions.inPlay || cardState == CardStateOptions.inPlayAttacking ||
				cardState == CardStateOptions.inPlayTransforming;
	}

	public bool IsInPlayOrDying(){
		return IsInPlay() || cardState == CardStateOptions.waitingToDie;
	}

	public bool IsInHand(){return IsInHandState(cardState);}

	/// <summary>
	/// Every in-hand state, including cards being moved, shown, played, just created or waiting to
	/// be played.
	/// </summary>
	private bool IsInHandState(CardStateOptions chosenState){
		return chosenState == CardStateOptions.inHand || chosenState == CardStateOptions.inHandMoving || 
		chosenState == CardStateOptions.inHandPlaying || chosenState == CardStateOptions.inHandShowing || 
		chosenState == CardStateOptions.inHandJustCreated || chosenState == CardStateOptions.waitingToBePlayed;
	}

	public bool IsCharacter(){
		return cardType == CardTypeOptions.Hero || cardType == CardTypeOptions.Minion;
	}

	public CardScript GetOwnHero(){
		return manager.GetHero(isPlayer);
	}

	/// <summary>
	/// Missing health: max 5 with current 2 gives 3.
	/// </summary>
	public int GetCurrentDamage(){
		return currentMaxHealth - currentHealth;
	}

	/// <summary>
	/// Front line counts only on the board and not while the unit is stealthed.
	/// </summary>
	public bool IsFrontLine(){
		if(!IsInPlay()){
			return false;
		}
		if(currentFrontLine && !stealth){
			return true;
		}
		return false;
	}

	public float GetValueInPlay(){
		return manager.GetValueInPlay(this);
	}

	/// <summary>
	/// Jammed cards lose any special attack scoring.
	/// </summary>
	public bool HasSpecialAttackScoring(){
		return rawCardData.specialAttackScoringCriteria && !jammed; 
	}
}
