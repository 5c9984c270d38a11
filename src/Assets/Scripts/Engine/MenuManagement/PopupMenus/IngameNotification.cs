/// <summary>
/// Holds one in-game notification: a kind from the nested EType list, an untyped data object and an
/// integer defaulting to zero. Private setters mean only this class assigns them.
/// </summary>
public class IngameNotification
{
    public EType notificationType { get; private set; }
    public object data { get; private set; }
    public int userData { get; private set; }

    public IngameNotification(EType type, object notificationData, int notificationUserData = 0)
    {
        notificationType = type;
        data = notificationData;
        userData = notificationUserData;
    }

    public enum EType
    {
        QuestComplete,
        SeasonChange,
        TextMessage,
        PleaseRegisterMessage,
        NewsPiece,
        BalanceChanges,
        RankUp,
        TimedOffer,
        Prize,
        WatchAd,
    }
}
