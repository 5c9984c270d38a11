/*
 * Shows mana as available over total, so 3 of 5 reads "3/5", and turns an optional background
 * light on or off.
 */
using UnityEngine;
using TMPro;

public class ManaManager : MonoBehaviour {
    public TextMeshPro manaText;
    public SpriteRenderer bgLight;

    public void ShowMana (int totalMana, int availableMana) {
        manaText.text = availableMana + "/" + totalMana;
    }

    public void ShowLight (bool showY) {
        if (bgLight != null) {
            bgLight.gameObject.SetActive(showY);
        }
    }
}
