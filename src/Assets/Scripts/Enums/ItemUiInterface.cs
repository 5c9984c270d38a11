/// <summary>
/// Shared UI contract for obtainable items, covering the gem display, layering, description panels,
/// transparency, fading, rarity and item type.
/// </summary>
public interface ItemUiInterface {

	void SetGemsChange(int coins, bool origPosition);
	void SetLayer(int layerNumber);
	void ShowDescription(bool leftMove, bool skipDelay = false, System.Action done = null);
	void HideDescription();
	void SetCardTransparency(float newAlpha);
	void FadeCard(float newAlpha, float timeToFade);
	int GetRarity();
	ObtainableItemType GetItemType();
}
