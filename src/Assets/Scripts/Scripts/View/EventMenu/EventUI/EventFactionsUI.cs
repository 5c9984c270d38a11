/*
 * Shows two faction emblems and a pair of bars whose lengths split one fixed total in proportion
 * to each faction's points, lights the leading faction, and shows a localized winner line. Setup
 * reads the total bar length once, as twice faction1Bar's starting x scale, so both bars are
 * expected to start at half length. Setup and later UpdateFactionCounter calls store the points in
 * fields, which SetFactionBars and SetWonFactionName then read.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class EventFactionsUI : MonoBehaviour
{
    public SpriteRenderer factionSprite1;
    public SpriteRenderer factionSprite2;
    public GameObject faction1Bar;
    public GameObject faction2Bar;
    public GameObject faction1Light;
    public GameObject faction2Light;
    public TextMeshPro factionWonText;

    private float totalSizeFactionBar = -1;
    private int faction1Points = -1;
    private int faction2Points = -1;

    #region Setup

    public void Setup(CardSprites cardSprites, TimedEventMainData eventData, int faction1Points, int faction2Points)
    {
        // totalSizeFactionBar starts at -1, so it is read only on the first Setup; a later read
        // would pick up a scale that SetFactionBars has already changed.
        if (totalSizeFactionBar < 0)
        {
            totalSizeFactionBar = faction1Bar.transform.localScale.x * 2;            
        }

        factionSprite1.sprite = cardSprites.GetCardOverSpriteEventArmy(eventData.faction1Data.FactionArmy);
        factionSprite2.sprite = cardSprites.GetCardOverSpriteEventArmy(eventData.faction2Data.FactionArmy);
        HideFactionWonText();

        UpdateFactionCounter(faction1Points, faction2Points);
    }

    public void HideFactionWonText()
    {
        factionWonText.gameObject.SetActive(false);
    }
    #endregion

    #region FactionsPoints
    public void UpdateFactionCounter(int faction1Points, int faction2Points)
    {
        this.faction1Points = faction1Points;
        this.faction2Points = faction2Points;

        // When neither side has points, both are set to 1, giving an even split with no light. For
        // example (0, 0) becomes (1, 1), and each bar gets half of totalSizeFactionBar.
        if (faction1Points <= 0 && faction2Points <= 0)
        {
            this.faction1Points = 1;
            this.faction2Points = 1;
        }

        SetFactionBars();
    }

    private void SetFactionBars()
    {
        // A mixed input such as (-3, 5) gets past the check above and stops here, leaving the bars
        // as they were.
        if (faction1Points < 0 || faction2Points < 0)
        {
            return;
        }

        float total = faction1Points + faction2Points;

        if (total == 0)
        {
            return;
        }

        // Example: 30 and 10 give a total of 40, so percentage1 is 0.75 and percentage2 is 0.25.
        // With a total size of 4 the bars get x scales of 3 and 1, and only faction1Light turns
        // on.
        float percentage2 = (float)faction2Points / total;
        float percentage1 = (float)faction1Points / total;

        faction1Bar.GetComponentInChildren<SpriteRenderer>().color = Color.green;
        faction2Bar.GetComponentInChildren<SpriteRenderer>().color = Color.red;

        // The comparisons are strict, so on equal points neither light is active.
        faction1Light.SetActive(percentage1 > percentage2);
        faction2Light.SetActive(percentage1 < percentage2);
                
        faction1Bar.transform.localScale = new Vector3(totalSizeFactionBar * percentage1, faction1Bar.transform.localScale.y, faction1Bar.transform.localScale.z);
        faction2Bar.transform.localScale = new Vector3(totalSizeFactionBar * percentage2, faction2Bar.transform.localScale.y, faction2Bar.transform.localScale.z);
    }

    public void SetWonFactionName(bool hasGuildPrize, TimedEventMainData eventData)
    {
        if (faction1Points == faction2Points)
        {
            factionWonText.gameObject.SetActive(false);
        }

        if (hasGuildPrize)
        {
            factionWonText.gameObject.SetActive(true);
            // The text's first child is shown only when hasGuildPrize is true.
            factionWonText.gameObject.transform.GetChild(0).gameObject.SetActive(true);
        }
        else
        {
            factionWonText.gameObject.SetActive(true);
            factionWonText.gameObject.transform.GetChild(0).gameObject.SetActive(false);
        }

        // The comparison is strict, so equal points pick faction 2's name.
        string factionName = faction1Points > faction2Points ? GameStaticData.GetEventFactionName(eventData.faction1Data.FactionArmy) : GameStaticData.GetEventFactionName(eventData.faction2Data.FactionArmy);
        // The placeholder "{[0]}" in the translated term is replaced with the upper-cased faction
        // name.
        factionWonText.text = LocalizationManager.GetTermTranslation("MainMenu/Events/EventFactionWon").Replace("{[0]}", factionName.ToUpper());
    }

    #endregion
}
