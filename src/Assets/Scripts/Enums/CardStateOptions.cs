/// <summary>
/// Card lifecycle states numbered implicitly from inDeck at zero, so inserting a member renumbers
/// every later one.
/// </summary>
public enum CardStateOptions {
	inDeck,
	inHand,
	inPlay,
	inPlayAttacking,
	waitingToBePlayed,
	waitingToDie,
	inCemetery,
	drawing,
	inHandShowing,
	inHandMoving,
	inHandPlaying,
	removedFromGame,
    inHandJustCreated,
	inMulliganSelected,
	inMulliganDiscarded,
	inPlayTransforming
}
