/// <summary>
/// Pairs a card with its copy count; adjusted mana cost starts equal to the card's base cost.
/// </summary>
public class CardListItemData
    {
        public RawCardScript rawCard { get; set; }
        public int numberOfCopies { get; set; }
        public int adjustedManaCost;

        public CardListItemData(RawCardScript card, int copies) {
            rawCard = card;
            numberOfCopies = copies;
            adjustedManaCost = card.manaCost;
        }
    }
