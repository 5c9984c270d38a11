/// <summary>
/// Where a client stands across connection, lobby, menu and room, with undefined as zero.
/// </summary>
public enum ConnectionStatus {
	undefined	=	0,
	connected	=	1,
	lobby		=	2,
	mainMenu	=	3,
	inRoom		=	4,
	disconnected	=	5,
	changing	=	6,
	limbo		=	7,
}
