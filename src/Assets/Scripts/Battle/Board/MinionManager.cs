/*
 * Keeps the units on one board in two ordered lists, one per side, and maps each list index to a
 * world position from the two slot-position arrays. Callers use a signed slot number: positive
 * slots count rightward from 1, negative slots count leftward from -1, and 0 means no slot. To
 * place a unit, AdjustedSlot clamps or redirects the requested slot, the unit is inserted into its
 * list, and ReassembleMinions tweens every unit to the position of its index. While a unit is
 * dragged, GetClosestAvailableSlot and ReassembleMinionsWhilePlayingUnit preview the gap it would
 * leave.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class MinionManager : MonoBehaviour {
	public BattleManager manager;
	public Vector2[] leftSlotPos;
	public Vector2[] rightSlotPos;

	public SpriteRenderer cardShadow;
	public float timeToMove = 0.4f;

	/// <summary>
	/// Index 0 of each list is the unit next to the hero, and index i sits at slot position i of
	/// its side. The lists are created in Start, so calls made before Start find them null.
	/// </summary>
	private List<CardScript> leftMinions;
	private List<CardScript> rightMinions;
	/// <summary>
	/// Set true when a play or summon tween starts and cleared by FinishedAnim from the tween's
	/// OnComplete; the coroutines poll it.
	/// </summary>
	private bool animFlag;

	/// <summary>
	/// Compared with the slot under the dragged unit in ReassembleMinionsWhilePlayingUnit; when the
	/// two are equal, the preview is skipped.
	/// </summary>
	private int lastUnitPos;

	// Use this for initialization
	private void Start() {
		leftMinions = new List<CardScript>();
		rightMinions = new List<CardScript>();
	}

	/// <summary>
	/// Converts a signed slot to a world position; for example, slot 3 reads rightSlotPos[2] and
	/// slot -2 reads leftSlotPos[1].
	/// </summary>
	public Vector2 GetSlotPos(int slotNum) {
		if (slotNum > 0) {
			return GetRightSlotPos(GetIndexFromSlot(slotNum));
		} else {
			return GetLeftSlotPos(GetIndexFromSlot(slotNum));
		}
	}

	private Vector2 GetLeftSlotPos(int slotNum) {
		// Shifts the configured y by the device's unit Y offset factor times the normalized aspect
		// adjustment.
		float unitHeightAdj = manager.DeviceVariables().unitYOffsetAdjFactor * GameStaticData.aspectAdjustNorm;
		return new Vector2(leftSlotPos[slotNum].x, leftSlotPos[slotNum].y + unitHeightAdj);
	}

	private Vector2 GetRightSlotPos(int slotNum) {
		float unitHeightAdj = manager.DeviceVariables().unitYOffsetAdjFactor * GameStaticData.aspectAdjustNorm;
		return new Vector2(rightSlotPos[slotNum].x, rightSlotPos[slotNum].y + unitHeightAdj);
	}

	/// <summary>
	/// Only the x distance counts. On each side with room, indices up to the current count are
	/// candidates, so the result is an occupied slot (insert before it) or the first empty one,
	/// never a gap further out. The left side is checked second with a strict comparison, so a tie
	/// keeps the right slot. Returns 0 when both sides are full.
	/// </summary>
	public int GetClosestAvailableSlot(Vector2 pos) {
		int closestSlot = 0;
		float minDistance = 1000000;
		if (AvailableRightSlot()) {
			for (int i = 0; i < rightSlotPos.Length; i++) {
				float dist = Mathf.Abs(pos.x - rightSlotPos[i].x);
				if (dist < minDistance && i <= rightMinions.Count) {
					minDistance = dist;
					closestSlot = i + 1;
				}
			}
		}

		if (AvailableLeftSlot()) {
			for (int i = 0; i < leftSlotPos.Length; i++) {
				float dist = Mathf.Abs(pos.x - leftSlotPos[i].x);
				if (dist < minDistance && i <= leftMinions.Count) {
					minDistance = dist;
					closestSlot = -(i + 1);
				}
			}
		}

		return closestSlot;
	}

	/// <summary>
	/// List.Insert shifts the units at and after the index one place outward; their positions only
	/// change on a later ReassembleMinions.
	/// </summary>
	private void InsertMinion(CardScript card, int slotNum) {
		int adjustedSlot = AdjustedSlot(slotNum);
		if (adjustedSlot > 0) {
			rightMinions.Insert(GetIndexFromSlot(adjustedSlot), card);
		} else {
			leftMinions.Insert(GetIndexFromSlot(adjustedSlot), card);
		}
	}

	/// <summary>
	/// Turns a requested slot into one that keeps each list contiguous. For example, with 2 units
	/// on the right and slot 5 requested, index 4 exceeds the count, so slot 3 is returned; if the
	/// right side were full, the next left slot would be returned instead. Slot 0 falls back to the
	/// balancing rule of GetNextSlotWithoutDisplacing.
	/// </summary>
	private int AdjustedSlot(int desiredSlot) {
		// On a full board the request is logged and returned unchanged.
		if (!IsAvailableSlot()) {
			CustomDebug.LogError("AdjustedSlot with no slots available, for desiredSlot " + desiredSlot);
			return desiredSlot;
		}

		if (desiredSlot == 0) {
			CustomDebug.LogWarning("AdjustedSlot with desiredSlot = 0");
			return GetNextSlotWithoutDisplacing();
		}

		if (desiredSlot > 0) {
			if (!AvailableRightSlot()) {
				return GetNextLeftSlot();
			} else if (GetIndexFromSlot(desiredSlot) > rightMinions.Count) {
				return GetNextRightSlot();
			}
		} else {
			if (!AvailableLeftSlot()) {
				return GetNextRightSlot();
			} else if (GetIndexFromSlot(desiredSlot) > leftMinions.Count) {
				return GetNextLeftSlot();
			}
		}

		return desiredSlot;
	}

	private bool AvailableRightSlot() {
		return rightMinions.Count < rightSlotPos.Length;
	}

	private bool AvailableLeftSlot() {
		return leftMinions.Count < leftSlotPos.Length;
	}

	/// <summary>
	/// Maps slot 1 and slot -1 both to index 0.
	/// </summary>
	private int GetIndexFromSlot(int slot) {
		if (slot > 0) {
			return slot - 1;
		} else {
			return -slot - 1;
		}
	}

	/// <summary>
	/// Places the card and tweens its scale to the summoned size factor, then yields in 0.1 s steps
	/// until the tween's OnComplete clears animFlag. The timeToMove parameter hides the field of
	/// the same name.
	/// </summary>
	public IEnumerator PlayMinionFromHand(CardScript card, int slotNum, float timeToMove) {
		MoveMinionIntoSlot(card, slotNum, false);
		animFlag = true;
		card.transform.DOScale(Vector3.one * manager.globalVars.unitSummonedSizeFactor, timeToMove).OnComplete(FinishedAnim);
		while (animFlag) {
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Like PlayMinionFromHand, except the card itself is passed as the one to skip during
	/// reassembly, and it scales with an elastic ease to the in-play size for its type and owner.
	/// </summary>
	public IEnumerator SummonMinion(CardScript card, int summonSlot, float timeToMove) {
		MoveMinionIntoSlot(card, summonSlot, true);
		animFlag = true;
		card.transform.DOScale(manager.GetUnitSizeInPlay(card.cardType, card.isPlayer), timeToMove).SetEase(Ease.OutElastic).OnComplete(FinishedAnim);
		while (animFlag) {
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Reparents the card under this board before inserting it, then refreshes the positions of all
	/// units.
	/// </summary>
	public void MoveMinionIntoSlot(CardScript card, int pos, bool skipMovingMinion) {
		card.transform.parent = transform;
		InsertMinion(card, pos);

		if (skipMovingMinion) {
			ReassembleMinions(card);
		} else {
			ReassembleMinions();
		}
	}

	/// <summary>
	/// Swaps the reference at the original card's index, so the new card takes over its slot
	/// without any position refresh. The left list is searched before the right, and only the first
	/// match is replaced.
	/// </summary>
	public void ReplaceUnit(CardScript originalCard, CardScript newCard) {
		newCard.transform.parent = transform;
		for (int i = 0; i < leftMinions.Count; i++) {
			if (leftMinions[i] == originalCard) {
				leftMinions[i] = newCard;
				return;
			}
		}

		for (int i = 0; i < rightMinions.Count; i++) {
			if (rightMinions[i] == originalCard) {
				rightMinions[i] = newCard;
				return;
			}
		}
		CustomDebug.LogError("Couldn't find card among units in play " + originalCard.cardName);
	}

	/// <summary>
	/// Appends to the shorter side, with ties going right; for example, 1 right and 1 left gives
	/// slot 2, and 2 right and 1 left gives slot -2.
	/// </summary>
	public int GetNextSlotWithoutDisplacing() {
		if (rightMinions.Count <= leftMinions.Count) {
			return GetNextRightSlot();
		} else {
			return GetNextLeftSlot();
		}
	}

	/// <summary>
	/// Returns the slot just outward of the card: right index i gives slot i+2 and left index i
	/// gives -(i+2), so left index 0 gives -2. Heroes, cards not found, and cards on a full side
	/// get the balancing slot instead.
	/// </summary>
	public int GetNextSlotToCard(CardScript card) {
		int slot = GetNextSlotWithoutDisplacing();
		if (card.cardType == CardTypeOptions.Hero) {
			return slot;
		}

		if (rightMinions.Contains(card) && AvailableRightSlot()) {
			slot = rightMinions.IndexOf(card) + 2;
		} else if (leftMinions.Contains(card) && AvailableLeftSlot()) {
			slot = -(leftMinions.IndexOf(card) + 2);
		} else {
			CustomDebug.LogWarning("Can't GetNextSlotToCard for " + card.cardName +
				" with rightMinions.Count " + rightMinions.Count +
				", and leftMinions.Count " + leftMinions.Count);
		}
		return slot;
	}

	private int GetNextRightSlot() {
		return rightMinions.Count + 1;
	}

	private int GetNextLeftSlot() {
		return -(leftMinions.Count + 1);
	}

	/// <summary>
	/// Treats the last array entry as the outermost slot and returns it without the device height
	/// adjustment.
	/// </summary>
	public Vector3 GetLeftMostPos() {
		if (leftSlotPos != null && leftSlotPos.Length > 0) {
			return new Vector3(leftSlotPos[leftSlotPos.Length - 1].x, leftSlotPos[leftSlotPos.Length - 1].y, 0);
		}
		return Vector3.zero;
	}

	public Vector3 GetRightMostPos() {
		if (rightSlotPos != null && rightSlotPos.Length > 0) {
			return new Vector3(rightSlotPos[rightSlotPos.Length - 1].x, rightSlotPos[rightSlotPos.Length - 1].y, 0);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// With one slot required, returns the position of the next empty slot: the only side with room
	/// if one side is full, else the side of pos.x, else the shorter side, with ties going right.
	/// </summary>
	public Vector2 GetNextSlotPos(Vector2 pos, int nextSlotRequired = 1) {
		if (nextSlotRequired == 1) {
			// If the board is filled on either side, assign it to the one available
			if (rightMinions.Count >= rightSlotPos.Length) {
				return GetLeftSlotPos(leftMinions.Count);
			}
			if (leftMinions.Count >= leftSlotPos.Length) {
				return GetRightSlotPos(rightMinions.Count);
			}

			if (pos.x > 0) {
				return AvailableRightSlot() ? GetRightSlotPos(rightMinions.Count) : GetLeftSlotPos(leftMinions.Count);
			}
			if (pos.x < 0) {
				return AvailableLeftSlot() ? GetLeftSlotPos(leftMinions.Count) : GetRightSlotPos(rightMinions.Count);
			}
			if (rightMinions.Count > leftMinions.Count) {
				return GetLeftSlotPos(leftMinions.Count);
			}
			if (leftMinions.Count > rightMinions.Count) {
				return GetRightSlotPos(rightMinions.Count);
			}
			return GetRightSlotPos(rightMinions.Count);
		} else {
			// For more slots, walks outward depth by depth, visiting the side of pos.x first, and
			// counts empty slots until it reaches the requested number. Example: 1 unit on the
			// right, 0 on the left, pos.x > 0 and two slots required: depth 0 gives -1 and depth 1
			// gives 2, so right index 1 is returned.
			int nextSlot = 0;
			int counter = 0;
			int maxSlotsAvailable = Mathf.Max(rightSlotPos.Length, leftSlotPos.Length);
			for (int i = 0; i < maxSlotsAvailable; i++) {
				if (pos.x > 0) {
					if (rightMinions.Count <= i) {
						nextSlot = i + 1;
						counter += 1;
						if (counter == nextSlotRequired) {
							break;
						}
					}
					if (leftMinions.Count <= i) {
						nextSlot = -i - 1;
						counter += 1;
						if (counter == nextSlotRequired) {
							break;
						}
					}
				} else {
					if (leftMinions.Count <= i) {
						nextSlot = -i - 1;
						counter += 1;
						if (counter == nextSlotRequired) {
							break;
						}
					}
					if (rightMinions.Count <= i) {
						nextSlot = i + 1;
						counter += 1;
						if (counter == nextSlotRequired) {
							break;
						}
					}
				}
			}
			// nextSlot stays 0 when there are fewer empty slots than requested; this case is only
			// logged.
			if (nextSlot == 0) {
				CustomDebug.LogError("GetNextSlot = 0, pos " + pos
					+ ", nextSlotRequired " + nextSlotRequired
					+ ", rightMinions.Count " + rightMinions.Count
					+ ", leftMinions.Count " + leftMinions.Count
				);
			}

			if (nextSlot < 0) {
				return GetLeftSlotPos(-nextSlot - 1);
			} else {
				return GetRightSlotPos(nextSlot - 1);
			}
		}
	}

	/// <summary>
	/// Counts free slots across both sides together, so a request for 3 passes with 2 free on the
	/// right and 1 on the left.
	/// </summary>
	public bool IsAvailableSlot(int numberOfSlotsNeeded = 1) {
		return numberOfSlotsNeeded <= AvailableSlotsCount();
	}

	public int AvailableSlotsCount() {
		return rightSlotPos.Length - rightMinions.Count +
			leftSlotPos.Length - leftMinions.Count;
	}

	/// <summary>
	/// The hero is adjacent to index 0 on each side, and a unit at index 0 lists the hero as its
	/// inner neighbour. For other units, the outer neighbour is added before the inner one. A unit
	/// found in neither list gets an empty result.
	/// </summary>
	public List<CardScript> GetAdjacentUnits(CardScript refMinion) {
		List<CardScript> adjacentUnits = new List<CardScript>();
		CardScript hero = manager.GetHero(refMinion.isPlayer);
		if (refMinion == hero) {
			if (leftMinions.Count > 0) {
				adjacentUnits.Add(leftMinions[0]);
			}
			if (rightMinions.Count > 0) {
				adjacentUnits.Add(rightMinions[0]);
			}
			return adjacentUnits;
		}

		for (int i = 0; i < leftMinions.Count; i++) {
			if (leftMinions[i] == refMinion) {
				if (leftMinions.Count > i + 1) {
					adjacentUnits.Add(leftMinions[i + 1]);
				}
				if (i > 0) {
					adjacentUnits.Add(leftMinions[i - 1]);
				} else {
					adjacentUnits.Add(hero);
				}
			}
		}
		for (int i = 0; i < rightMinions.Count; i++) {
			if (rightMinions[i] == refMinion) {
				if (rightMinions.Count > i + 1) {
					adjacentUnits.Add(rightMinions[i + 1]);
				}
				if (i > 0) {
					adjacentUnits.Add(rightMinions[i - 1]);
				} else {
					adjacentUnits.Add(hero);
				}
			}
		}
		return adjacentUnits;
	}

	/// <summary>
	/// Hides the drag shadow, then sends each non-null unit to the position of its index over the
	/// global reassemble time. The skipped card still gets its new position, but with the animate
	/// argument false. Returns that time, or 0 for an empty board.
	/// </summary>
	public float ReassembleMinions(CardScript minionToSkipAnim = null) {
		SetCardShadow(Vector2.zero, false);
		if (rightMinions.Count + leftMinions.Count <= 0) {
			return 0;
		}
		float timeToMove = manager.globalVars.minionReassembleTime;
		for (int i = 0; i < leftMinions.Count; i++) {
			Vector2 newPos = GetLeftSlotPos(i);
			if (leftMinions[i] != null) {
				leftMinions[i].UpdateMinionInPlayPosition(newPos, timeToMove, leftMinions[i] != minionToSkipAnim, true);
			}
		}
		for (int i = 0; i < rightMinions.Count; i++) {
			Vector2 newPos = GetRightSlotPos(i);
			if (rightMinions[i] != null) {
				rightMinions[i].UpdateMinionInPlayPosition(newPos, timeToMove, rightMinions[i] != minionToSkipAnim, true);
			}
		}
		return timeToMove;
	}

	/// <summary>
	/// Drag preview that leaves the lists unchanged: units at or beyond the candidate slot are
	/// drawn one index outward to open a gap, over two-thirds of the normal time, and the shadow
	/// appears at the candidate slot. Example: with candidate slot 2, right index 0 stays and right
	/// index 1 moves to position 2.
	/// </summary>
	public void ReassembleMinionsWhilePlayingUnit(Vector2 newUnitPos) {
		int potentialSlot = GetClosestAvailableSlot(newUnitPos);
		if (potentialSlot == lastUnitPos) {
			return;
		}

		float timeToMove = manager.globalVars.minionReassembleTime / 1.5f;
		for (int i = 0; i < rightMinions.Count; i++) {
			int pos = potentialSlot > 0 && i >= potentialSlot - 1 ? i + 1 : i;
			Vector2 newPos = GetRightSlotPos(pos);
			rightMinions[i].UpdateMinionInPlayPosition(newPos, timeToMove, false, true);
		}

		for (int i = 0; i < leftMinions.Count; i++) {
			int pos = potentialSlot < 0 && i >= -potentialSlot - 1 ? i + 1 : i;
			Vector2 newPos = GetLeftSlotPos(pos);
			leftMinions[i].UpdateMinionInPlayPosition(newPos, timeToMove, false, true);
		}
		SetCardShadow(GetSlotPos(potentialSlot), true);
	}

	/// <summary>
	/// Places the shadow a fixed distance below the given point; showY sets whether it is visible.
	/// </summary>
	private void SetCardShadow(Vector2 pos, bool showY) {
		if (cardShadow == null) {
			return;
		}
		cardShadow.transform.position = new Vector2(pos.x, pos.y - 1.12f);
		cardShadow.gameObject.SetActive(showY);
	}

	private void FinishedAnim() {
		animFlag = false;
	}

	/// <summary>
	/// Calls ActivateMinion on every unit, left side first; BroadcastActivateMinion does the same.
	/// </summary>
	public void ActivateMinions(bool isPlayerTurn) {
		for (int i = 0; i < leftMinions.Count; i++) {
			leftMinions[i].ActivateMinion(isPlayerTurn);
		}
		for (int i = 0; i < rightMinions.Count; i++) {
			rightMinions[i].ActivateMinion(isPlayerTurn);
		}
	}

	/// <summary>
	/// Searches both sides; Remove deletes the first matching entry.
	/// </summary>
	public void RemoveMinion(CardScript deadMinion) {
		for (int i = 0; i < leftMinions.Count; i++) {
			if (leftMinions[i] == deadMinion) {
				leftMinions.Remove(deadMinion);
			}
		}
		for (int i = 0; i < rightMinions.Count; i++) {
			if (rightMinions[i] == deadMinion) {
				rightMinions.Remove(deadMinion);
			}
		}
	}

	/// <summary>
	/// Keeps the units whose IsInPlay is true, ordered by orderInPlay; GetUnitList applies the same
	/// filter but keeps left-then-right list order.
	/// </summary>
	public List<CardScript> GetMinionList() {
		List<CardScript> minions = new List<CardScript>();
		for (int i = 0; i < leftMinions.Count; i++) {
			if (leftMinions[i].IsInPlay()) {
				minions.Add(leftMinions[i]);
			}
		}

		for (int i = 0; i < rightMinions.Count; i++) {
			if (rightMinions[i].IsInPlay()) {
				minions.Add(rightMinions[i]);
			}
		}
		return minions.OrderBy(card => card.orderInPlay).ToList();
	}

	public List<CardScript> GetUnitList() {
		List<CardScript> units = new List<CardScript>();
		for (int i = 0; i < leftMinions.Count; i++) {
			if (leftMinions[i].IsInPlay()) {
				units.Add(leftMinions[i]);
			}
		}

		for (int i = 0; i < rightMinions.Count; i++) {
			if (rightMinions[i].IsInPlay()) {
				units.Add(rightMinions[i]);
			}
		}
		return units;
	}

	public void BroadcastActivateMinion(bool playerTurn) {
		for (int i = 0; i < leftMinions.Count; i++) {
			leftMinions[i].ActivateMinion(playerTurn);
		}

		for (int i = 0; i < rightMinions.Count; i++) {
			rightMinions[i].ActivateMinion(playerTurn);
		}
	}

	public bool IsThereFrontLine() {
		for (int i = 0; i < leftMinions.Count; i++) {
			if (leftMinions[i].IsFrontLine()) {
				return true;
			}
		}

		for (int i = 0; i < rightMinions.Count; i++) {
			if (rightMinions[i].IsFrontLine()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the card's signed slot, searching left first, or 0 if it is absent; GetCardInPos is
	/// the inverse.
	/// </summary>
	public int GetIndexOfCard(CardScript card) {
		for (int i = 0; i < leftMinions.Count; i++) {
			if (leftMinions[i] == card) {
				return -(i + 1);
			}
		}
		for (int i = 0; i < rightMinions.Count; i++) {
			if (rightMinions[i] == card) {
				return i + 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Logs and returns null for slot 0 or for a slot past the filled count of its side.
	/// </summary>
	public CardScript GetCardInPos(int indexInPlay) {
		CustomDebug.Log("Getting card in pos " + indexInPlay + ", cards on right side: " + rightMinions.Count + " and on left " + leftMinions.Count);
		if (indexInPlay > 0) {
			if (indexInPlay > rightMinions.Count) {
				CustomDebug.LogError("GetCardInPos with indexInPlay " + indexInPlay + " higher than rightMinions.Count " + rightMinions.Count);
				return null;
			}
			return rightMinions[indexInPlay - 1];
		} else if (indexInPlay < 0) {
			if (-indexInPlay > leftMinions.Count) {
				CustomDebug.LogError("GetCardInPos with indexInPlay " + indexInPlay + " higher than leftMinions.Count " + leftMinions.Count);
				return null;
			}
			return leftMinions[-indexInPlay - 1];
		}
		CustomDebug.LogError("Can't find unit in play with index " + indexInPlay);
		return null;
	}
}
