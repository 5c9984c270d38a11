// Same numbers as the cards' cardRarity.
public enum CardRarity {
    common = 1,
    rare = 2,
    epic = 3,
    legendary = 4
}
