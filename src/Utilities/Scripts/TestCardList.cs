/*
 * At scene start, walks every card in the assigned collections and logs a warning naming each card
 * that has a null entry in any ability-logic animation list. The walk goes from cardCollections to
 * each card's cardAbilities, each ability's abilityLogic and each logic's cardAnimations, skipping
 * any level that is null or empty. It only writes to the log and changes no data.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestCardList : MonoBehaviour
{
    public List<CardsCollection> cardCollections;
	void Start()
    {
        TestEmptyArrays();
    }

    /// <summary>
    /// A null list is skipped before its Count is read, so a card without abilities, logic or
    /// animation lists produces no warning and does not stop the walk.
    /// </summary>
    void TestEmptyArrays()
    {
        Debug.Log("Starting TestEmptyArrays");
        for (int i = 0; i < cardCollections.Count; i++)
        {
            for (int j = 0; j < cardCollections[i].cardLibrary.Count; j++)
            {
                if(cardCollections[i].cardLibrary[j].cardAbilities != null)
                {
                    if(cardCollections[i].cardLibrary[j].cardAbilities.Count > 0)
                    {
                        for (int k = 0; k < cardCollections[i].cardLibrary[j].cardAbilities.Count; k++)
                        {
                            if(cardCollections[i].cardLibrary[j].cardAbilities[k].abilityLogic != null)
                            {
                                if(cardCollections[i].cardLibrary[j].cardAbilities[k].abilityLogic.Count > 0)
                                {
                                    for (int l = 0; l < cardCollections[i].cardLibrary[j].cardAbilities[k].abilityLogic.Count; l++)
                                    {
                                        if(cardCollections[i].cardLibrary[j].cardAbilities[k].abilityLogic[l].cardAnimations != null)
                                        {
                                            if(cardCollections[i].cardLibrary[j].cardAbilities[k].abilityLogic[l].cardAnimations.Count > 0)
                                            {
                                                for (int m = 0; m < cardCollections[i].cardLibrary[j].cardAbilities[k].abilityLogic[l].cardAnimations.Count; m++)
                                                {
                                                    // Each null animation gives its own warning, so a
                                                    // card with two null entries is logged twice. The
                                                    // card name is the only location the message gives.
                                                    if(cardCollections[i].cardLibrary[j].cardAbilities[k].abilityLogic[l].cardAnimations[m] == null)
                                                        Debug.LogWarning("!!! Empty animation pointer in " + cardCollections[i].cardLibrary[j].cardName);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        Debug.Log("Finished TestEmptyArrays");
    }
}
