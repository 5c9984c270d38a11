/// <summary>
/// Private message codes numbered zero to seven, covering invites, practice requests and connection
/// checks.
/// </summary>
public enum PrivateMessages {
	RefreshInvites			=	0,
	Practice				=	1,
	RemovePractice			=	2,
	AcceptPractice			=	3,
	CheckUserOnline			=	4,
	AckUserOnline			=	5,
	DuplicateConnectionCheck	=	6,
	ExpelForDuplicateConnection   =   7,
}
