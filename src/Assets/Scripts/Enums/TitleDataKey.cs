// The name of each value is the key of the title data entry.
public enum TitleDataKey {
    ServerVersion,
    ConnectionSettings,
    CurrentSeason,
    AssetBundlesData,
    Promotions,
    DailyStore,
    cardSellValue,
    EventIds,
    ServerFlags,
    LeaguePrizes
}
