// The value is the index of the tab and of its button in ShopmenuManager (6 is the coupon tab).
public enum ShopTabType {
    CratesShop = 0,
    SpecialShop = 1,
    CardShop = 2,
    CosmeticShop = 3,
    CoinsShop = 4,
    TicketsShop = 5,
    CouponShop = 6
}
