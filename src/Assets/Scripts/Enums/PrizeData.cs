/// <summary>
/// Prize display record holding text, a sprite and a quantity; by default the text and sprite are
/// null and the quantity is zero.
/// </summary>
public struct PrizeData {
	public string textMsg;
	public UnityEngine.Sprite prizeSprite;
	public int prizeQuantity;
}
