/*
 * Turns a card list into a count of units versus other cards and a seven-bucket mana-cost
 * histogram, then writes the localized counts and resizes each mana bar. Setup recomputes
 * everything from the list it is given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class DeckInfoManager : MonoBehaviour
{
    public TextMeshPro tacticsNumber;
    public TextMeshPro minionsNumber;
    public TextMeshPro[] manaNumber;
    public GameObject[] manaBar;

    public void Setup (List<RawCardScript> entries)
    {
        List<int> cardInstances = new List<int>();
        List<RawCardScript> cardInstanceList = new List<RawCardScript>();
        int numTactics = 0;
        int numUnits = 0;
        // Index 0 holds costs up to 1 and index 6 holds costs of 7 and above. A cost c from 2 to 6
        // lands at index c - 1.
        int[] manaCounter = new int[7];
        for (int i = 0; i < manaCounter.Length; i++)
        {
            manaCounter[i] = 0;
        }
        foreach (RawCardScript card in entries)
        {
            if (card.IsUnit())
            {
                numUnits++;
            }
            else
            {
                numTactics++;
            }
            if (card.manaCost <= 1)
            {
                manaCounter[0]++;
            }
            else if (card.manaCost >= 7)
            {
                manaCounter[6]++;
            }
            else
            {
                manaCounter[card.manaCost - 1]++;
            }

            if (cardInstanceList.Contains(card))
            {
                cardInstances[cardInstanceList.IndexOf(card)]++;
            }
            else
            {
                cardInstanceList.Add(card);
                cardInstances.Add(1);
            }
        }
        tacticsNumber.text = numTactics.ToString() + " " + LocalizationManager.GetTranslation("MenuDeck/HUD/DeckDescription/Spells");
        minionsNumber.text = numUnits.ToString() + " " + LocalizationManager.GetTranslation("MenuDeck/HUD/DeckDescription/Minions");

        // The loop runs over manaNumber's length, so manaBar needs at least that many entries and
        // manaNumber can have at most seven.
        for (int i = 0; i < manaNumber.Length; i++)
        {
            manaNumber[i].text = manaCounter[i].ToString();
            // Bars stop growing at 8 cards. For example, 10 cards at cost 3 give a barSize of 8,
            // an x scale of 2.4 and a label x position of -0.456.
            int barSize = manaCounter[i] > 8 ? 8 : manaCounter[i];
            manaBar[i].transform.localScale = new Vector3(barSize * 0.3f, manaBar[i].transform.localScale.y, manaBar[i].transform.localScale.z);
            manaNumber[i].gameObject.transform.localPosition = new Vector2(barSize * (-0.057f), manaNumber[i].gameObject.transform.localPosition.y);
        }
    }
}
