/// <summary>
/// Item kinds returned by ItemUiInterface.GetItemType, with card as the zero default.
/// </summary>
public enum ObtainableItemType {
	card			=	0,
	cosmetic		=	10,
	currency		=	20
}
