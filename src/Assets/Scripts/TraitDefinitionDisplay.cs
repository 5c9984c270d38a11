/*
 * Builds the list of traits a card shows and plays it into a column of description boxes. Each
 * GetAbilityList overload turns a CardScript or a RawCardScript into an ordered list of
 * DefinedTrait values. DisplayTraitList maps that list slot by slot onto abilitySlots, hides the
 * unused slots and drops any traits beyond the slot count. Each visible box grows out of startPos
 * after a delay staggered by its index. The first box gets a red background when it shows the
 * not-collectable marker; otherwise it copies the second box's background, replacing a red one
 * left from an earlier card.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using TMPro;

public class TraitDefinitionDisplay : MonoBehaviour
{
	/// <summary>
	/// Boxes placed in the scene beforehand and filled in order; their count caps how many traits
	/// can be shown.
	/// </summary>
	public TraitDescItem[] abilitySlots;
	public Vector2 attackTextPos;
	public Vector2 healthTextPos;
	public BattleManager manager;
	public Sprite redBoxSprite;
	/// <summary>
	/// Scale each box grows to, plus the default start delay and the per-box grow time, which also
	/// sets the stagger between boxes.
	/// </summary>
	[SerializeField] private float openSize = 1.15f;
	[SerializeField] private float defaultDelay = 0.8f;
	[SerializeField] private float timeToShow = 0.2f;
	
	/// <summary>
	/// Uses the serialized defaultDelay, while the raw-card version takes its delay from the
	/// caller.
	/// </summary>
	public void DisplayCardAbilities(CardScript cardToDisplay, Vector2 startPos)
	{
		var abilityList = GetAbilityList(cardToDisplay);
		DisplayTraitList(abilityList, startPos, openSize, timeToShow, defaultDelay);
	}
	
	public void DisplayRawCardAbilities(RawCardScript cardToDisplay, Vector2 startPos, float newDelay)
	{
		var abilityList = GetAbilityList(cardToDisplay);
		DisplayTraitList(abilityList, startPos, openSize, timeToShow, newDelay);
	}

	/// <summary>
	/// The timeToShow parameter hides the field of the same name; both public callers pass the
	/// field's value.
	/// </summary>
	private void DisplayTraitList(List<DefinedTrait> traitList, Vector2 startPos, float newSize, float timeToShow, float delay)
	{
		for(int i = 0; i < abilitySlots.Length; ++i)
		{
			if (i < traitList.Count) {
				abilitySlots[i].gameObject.SetActive(true);
				if (i == 0) {
					SetFirstBoxBg(traitList[i]);
				}
				abilitySlots[i].LoadTrait(traitList[i]);
				// Box i starts growing at delay + i*timeToShow. With the defaults 0.8 and 0.2,
				// boxes start at 0.8, 1.0 and 1.2 seconds and each takes 0.2 seconds, so they open
				// one after another.
				abilitySlots[i].ShowItem(timeToShow, delay + i*timeToShow, startPos, newSize*Vector3.one);
			} else {
				abilitySlots[i].gameObject.SetActive(false);
			}
		}
	}

	private void SetFirstBoxBg(DefinedTrait firstTrait)
	{
		// Without a red sprite assigned, the first box keeps whatever background it already has.
		if (redBoxSprite == null) return;
		if (firstTrait == DefinedTrait.notCollectable) {
			abilitySlots[0].bg.sprite = redBoxSprite;
		} else if (abilitySlots.Length > 1) {
			abilitySlots[0].bg.sprite = abilitySlots[1].bg.sprite;
		}
	}

	/// <summary>
	/// The order of these checks is the order the boxes appear on screen, and for a live card each
	/// trait depends only on its show flag.
	/// </summary>
	private List<DefinedTrait> GetAbilityList(CardScript cardToDisplay)
	{
		List<DefinedTrait> abilities = new List<DefinedTrait>();
		if (cardToDisplay.showRally) abilities.Add(DefinedTrait.rally);
		if (cardToDisplay.showBacklash) abilities.Add(DefinedTrait.backlash);
		if (cardToDisplay.showFrontLine) abilities.Add(DefinedTrait.frontLine);
		if (cardToDisplay.showSyphon) abilities.Add(DefinedTrait.syphon);
		if (cardToDisplay.showCantAttack) abilities.Add(DefinedTrait.cantAttack);
		if (cardToDisplay.showCovert) abilities.Add(DefinedTrait.covert);
		
		if (cardToDisplay.showJam) abilities.Add(DefinedTrait.jam);
		if (cardToDisplay.showCoward) abilities.Add(DefinedTrait.coward);
		if (cardToDisplay.showUnstoppable) abilities.Add(DefinedTrait.unstoppable);
		if (cardToDisplay.showPoisoned) abilities.Add(DefinedTrait.poisoned);
		if (cardToDisplay.showFast) abilities.Add(DefinedTrait.fast);
		if (cardToDisplay.showSneak) abilities.Add(DefinedTrait.sneak);
		if (cardToDisplay.showStun) abilities.Add(DefinedTrait.stunned);
		if (cardToDisplay.showStealth) abilities.Add(DefinedTrait.stealth);
		if (cardToDisplay.showTainted) abilities.Add(DefinedTrait.tainted);
		if (cardToDisplay.showGrowth) abilities.Add(DefinedTrait.growth);
		if (cardToDisplay.showShield) abilities.Add(DefinedTrait.shield);
		if (cardToDisplay.showPerfection) abilities.Add(DefinedTrait.perfection);
		if (cardToDisplay.showBloodThirst) abilities.Add(DefinedTrait.bloodThirst);
		
		if (cardToDisplay.showBattleHonour) abilities.Add(DefinedTrait.battleHonour);
		if (cardToDisplay.showDropPod) abilities.Add(DefinedTrait.dropPod);
		if (cardToDisplay.showRage) abilities.Add(DefinedTrait.rage);
		if (cardToDisplay.showInvulnerable) abilities.Add(DefinedTrait.invulnerable);
		if (cardToDisplay.showCorrupt) abilities.Add(DefinedTrait.corrupt);
		if (cardToDisplay.showMarkOfChaos) abilities.Add(DefinedTrait.markOfChaos);
		if (cardToDisplay.showCleave) abilities.Add(DefinedTrait.cleave);
		if (cardToDisplay.showBerzerk) abilities.Add(DefinedTrait.berzerk);
        if (cardToDisplay.showMaintenance) abilities.Add(DefinedTrait.maintenance);
        if (cardToDisplay.showPoisonous) abilities.Add(DefinedTrait.poisonous);
        // Survivor stays listed after it has been used up, through survivorSpent.
        if (cardToDisplay.showSurvivor || cardToDisplay.survivorSpent) abilities.Add(DefinedTrait.survivor);
        if (cardToDisplay.showFlank) abilities.Add(DefinedTrait.flank);
        if (cardToDisplay.showRelentless) abilities.Add(DefinedTrait.relentless);
        if (cardToDisplay.showSacrifice) abilities.Add(DefinedTrait.sacrifice);
        if (cardToDisplay.showSentenced) abilities.Add(DefinedTrait.sentenced);
        if (cardToDisplay.showReload) abilities.Add(DefinedTrait.reload);

        return abilities;
	}

	/// <summary>
	/// For a card definition, a trait is listed when its show flag is set or when the card has the
	/// trait itself, through a bool, a positive count or a Has method. The order differs from the
	/// CardScript overload.
	/// </summary>
	private List<DefinedTrait> GetAbilityList(RawCardScript cardToDisplay)
	{
		List<DefinedTrait> abilities = new List<DefinedTrait>();

		// Added first so it lands in box 0, where SetFirstBoxBg looks for it to turn the
		// background red.
		if(cardToDisplay.notInAlbum)
		{
			abilities.Add(DefinedTrait.notCollectable);
		}

		if(cardToDisplay.showBattleHonour | cardToDisplay.HasBattleHonour()) abilities.Add(DefinedTrait.battleHonour);
		if(cardToDisplay.showPerfection | cardToDisplay.HasPerfection()) abilities.Add(DefinedTrait.perfection);
		if (cardToDisplay.showRage || cardToDisplay.HasRage()) abilities.Add (DefinedTrait.rage);
		// Flying cards are also listed as unstoppable.
		if (cardToDisplay.showUnstoppable || cardToDisplay.unstoppable || cardToDisplay.flying) abilities.Add(DefinedTrait.unstoppable);
		if (cardToDisplay.showRally) abilities.Add(DefinedTrait.rally);
		if (cardToDisplay.showBacklash) abilities.Add(DefinedTrait.backlash);
		if (cardToDisplay.showShield || cardToDisplay.shield) abilities.Add(DefinedTrait.shield);
		if (cardToDisplay.showFrontLine || cardToDisplay.frontLine) abilities.Add(DefinedTrait.frontLine);
		if (cardToDisplay.showCantAttack || cardToDisplay.cantAttack) abilities.Add(DefinedTrait.cantAttack);
		if (cardToDisplay.showFast || cardToDisplay.fast) abilities.Add(DefinedTrait.fast);
		if (cardToDisplay.showStun) abilities.Add(DefinedTrait.stunned);
		
		if (cardToDisplay.showJam) abilities.Add(DefinedTrait.jam);
		if (cardToDisplay.showSyphon || cardToDisplay.syphon) abilities.Add(DefinedTrait.syphon);
		if (cardToDisplay.showCovert || cardToDisplay.covert) abilities.Add(DefinedTrait.covert);
		if (cardToDisplay.showCoward || cardToDisplay.coward) abilities.Add(DefinedTrait.coward);
		if (cardToDisplay.showPoisoned) abilities.Add(DefinedTrait.poisoned);
		if (cardToDisplay.showGrowth || cardToDisplay.growth) abilities.Add(DefinedTrait.growth);
		if (cardToDisplay.showSneak || cardToDisplay.sneak) abilities.Add(DefinedTrait.sneak);
		if (cardToDisplay.showTainted || cardToDisplay.tainted) abilities.Add(DefinedTrait.tainted);
		if (cardToDisplay.showStealth || cardToDisplay.stealth) abilities.Add(DefinedTrait.stealth);
		if (cardToDisplay.showBloodThirst || cardToDisplay.bloodThirst) abilities.Add(DefinedTrait.bloodThirst);
		
		if (cardToDisplay.showDropPod || cardToDisplay.dropPod) abilities.Add(DefinedTrait.dropPod);
		if (cardToDisplay.showInvulnerable || cardToDisplay.invulnerable) abilities.Add(DefinedTrait.invulnerable);
		if (cardToDisplay.showCorrupt || cardToDisplay.corrupt) abilities.Add(DefinedTrait.corrupt);
		if (cardToDisplay.showMarkOfChaos) abilities.Add(DefinedTrait.markOfChaos);
		// Cleave here, and maintenance and survivor below, are counts; any value above zero lists
		// the trait.
		if (cardToDisplay.showCleave || cardToDisplay.cleave > 0) abilities.Add(DefinedTrait.cleave);
		if (cardToDisplay.showBerzerk || cardToDisplay.berzerk) abilities.Add(DefinedTrait.berzerk);
        if (cardToDisplay.showMaintenance || cardToDisplay.maintenance > 0) abilities.Add(DefinedTrait.maintenance);
        if (cardToDisplay.showPoisonous || cardToDisplay.poisonous) abilities.Add(DefinedTrait.poisonous);
        if (cardToDisplay.showSurvivor || cardToDisplay.survivor > 0) abilities.Add(DefinedTrait.survivor);
        if (cardToDisplay.showSentenced) abilities.Add(DefinedTrait.sentenced);
        if (cardToDisplay.showRelentless) abilities.Add(DefinedTrait.relentless);
        if (cardToDisplay.showFlank || cardToDisplay.flank) abilities.Add(DefinedTrait.flank);
        if (cardToDisplay.showSacrifice) abilities.Add(DefinedTrait.sacrifice);
        if (cardToDisplay.showReload) abilities.Add(DefinedTrait.reload);
        return abilities;
	}

	public void SetSortingLayer(string layerName)
	{
		GameStaticData.SetSortingLayerRecursively(gameObject, layerName);
	}
}
