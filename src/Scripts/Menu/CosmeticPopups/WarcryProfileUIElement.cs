/*
 * Shows one warcry entry: Initialize binds it to the editing manager and to an item's localized
 * text and number, and Click sends its id back to that manager.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WarcryProfileUIElement : MonoBehaviour
{
    [SerializeField]
    private Button warcryButton;
    [SerializeField]
    private Image buttonImage;
    [SerializeField]
    private Localize warcryText;
    [SerializeField]
    private TextMeshProUGUI warcryNumber;

    private EditBadgeProfile manager;
    private string id;

    public void Initialize(EditBadgeProfile mgr, CosmeticItem entry)
    {
        manager = mgr;
        warcryText.SetTerm("Chat_Messages/warcry-" + entry.uniqueId);
        id = entry.uniqueId;
        warcryNumber.text = entry.cosmeticNumber.ToString();
    }

    public void setButtonActive(string uid)
    {
        // The entry matching uid is drawn at full opacity and can't be clicked; every other entry
        // is half transparent and clickable.
        warcryButton.interactable = id != uid;
        buttonImage.color = id == uid ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0.5f);
    }

    public void Click()
    {
        manager.changeWarcry(id);
    }
}
