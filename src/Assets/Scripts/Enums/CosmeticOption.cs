/// <summary>
/// Kinds of cosmetic item, with undefined as zero and each type spaced by ten.
/// </summary>
public enum CosmeticType {

	undefined	=	0,

	cardback	=	10,
	portrait	=	20,
	quote		=	30,
	warlordChat	=	40,
	badge		=	50
}
