// A product as the store describes it: its id (sku), the price to show, and the price and currency for revenue reports.
public class InAppProductDetail
{
    public string Sku;
    public string Price;
    public string CurrencyCode;
    public string PriceValue;

    public InAppProductDetail(string itemType, string sku, string type, string price, string title, string description, string json, string currencyCode, string priceValue)
    {
        Sku = sku;
        Price = price;
        CurrencyCode = currencyCode;
        PriceValue = priceValue;
    }
}
