using I2.Loc;

// An amount of a currency, given as a reward like cards and cosmetics.
public class CurrencyItem : ObtainableItem
{
    public CurrencyType currencyType;
    public int amount;

    public CurrencyItem()
    {
        itemType = ObtainableItemType.currency;
    }

    public string GetLocalizedName()
    {
        return LocalizationManager.GetTranslation("MenuShop/ItemType/" + currencyType);
    }
}
