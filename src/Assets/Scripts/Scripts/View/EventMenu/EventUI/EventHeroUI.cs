/*
 * Shows the player's hero for a timed event with a badge for the army of the hero's side, and
 * passes a tap on the hero to the menu manager to open deck selection. Setup must run before
 * OnClickHeroInfo, because the click uses the stored manager.
 */
using UnityEngine;

public class EventHeroUI : MonoBehaviour
{
    public SpriteRenderer heroSprite;
    public SpriteRenderer heroFactionSprite;

    private EventsMenuManager manager;

    #region Setup

    public void Setup(EventsMenuManager manager, TimedEventMainData eventData, PlayerTimedEventData playerEventData)
    {
        this.manager = manager;

        RawCardScript heroCard = manager.playerData.GetEventHeroCard(eventData, playerEventData.PlayerHeroId);

        if (heroCard != null)
        {
            heroSprite.sprite = heroCard.eventHeroSprite;

            // The faction check returns a bool: true uses the faction1 army sprite and false uses
            // the faction2 one.
            bool isFaction1 = manager.playerData.GetHeroFaction(playerEventData.PlayerHeroId);

            if (isFaction1)
            {
                heroFactionSprite.sprite = manager.cardSprites.GetCardOverSpriteEventArmy(eventData.faction1Data.FactionArmy);
            }
            else
            {
                heroFactionSprite.sprite = manager.cardSprites.GetCardOverSpriteEventArmy(eventData.faction2Data.FactionArmy);
            }
        }
    }

    #endregion

    #region Callbacks

    public void OnClickHeroInfo()
    {
        manager.DisplayChooseDeck();
    }

    #endregion
}
