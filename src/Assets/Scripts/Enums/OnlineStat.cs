/// <summary>
/// Online stat names with undefined at zero; the three Rating variants sit at 21 through 23.
/// </summary>
public enum OnlineStat {

	undefined	=	0,

	Xp			=	10,
	Rating		=	20,
	RatingA		=	21,
	RatingB		=	22,
	RatingC		=	23,
	MaxRating	=	30,
	EventRating =   40,
    LegendPoints =  50
}
