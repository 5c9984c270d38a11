// Same numbers as the cards' cardRarity.
public enum EnumCardQuality {
    COMMON = 1,
    RARE = 2,
    EPIC = 3,
    VERY_RARE = 4
}
