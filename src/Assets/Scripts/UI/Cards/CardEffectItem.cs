/*
 * Shows a card effect: its name, or the enchanting card's name when unnamed, above its
 * description.
 */
using UnityEngine;
using TMPro;
 
public class CardEffectItem : MonoBehaviour
{
    public TextMeshPro enchanterText;
    public TextMeshPro effectText;
 
    public void LoadEffect (CardEffect effect)
    {
        enchanterText.text = string.IsNullOrEmpty(effect.effectName) ? effect.enchantingCard.rawCardData.GetLocalizedCardName() : GameStaticData.GetEffectName(effect);
        effectText.text = GameStaticData.GetEffectDesc(effect);
    }
}
