using System;
using System.Collections.Generic;

// One page of the balance-changes popup.
[Serializable]
public class BalanceNewsDataDisplay
{
    public string message;
    public BalanceChangeSeriesData balanceChangeSeries;
    public bool lastSeries;
}

[Serializable]
public class BalanceChangeSeriesData
{
    public List<BalanceChangeItemData> balanceChanges;
}

// A card that was changed, and what changed in it.
[Serializable]
public class BalanceChangeItemData
{
    public string ChangedCardId;
    public List<BalanceChangeType> statsChanged;
}
