/*
 * Builds the profile editor where the player picks a badge and a warcry from the cosmetics they
 * own, and can tie that pair to the current deck. EditBadgeProfile sorts owned cosmetics by
 * number, splits them by type and creates one UI element per warcry and one BadgeProfileUIElement
 * per two badges. A click on an element calls back into changeBadge or changeWarcry, which write
 * the choice into the shared cosmetics data, redraw the highlights and tell the ProfilePopup. The
 * link toggle compares that choice with the deck's stored ids, copies the pair to the deck or
 * clears it, then uploads the deck.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// One row of badge slots; badgeButtons, badgeImages, badgeNumbers and ids are parallel arrays
/// indexed by slot, so every array must be at least as long as badgeButtons.
/// </summary>
public class BadgeProfileUIElement : MonoBehaviour
{
    [SerializeField] private Button[] badgeButtons = null;
    [SerializeField] private Image[] badgeImages = null;
    [SerializeField] private TextMeshProUGUI[] badgeNumbers = null;

    private EditBadgeProfile manager;
    /// <summary>
    /// Badge unique ids per slot; a slot that was never filled holds null and its button stays
    /// hidden.
    /// </summary>
    private string[] ids;

    /// <summary>
    /// Hides every slot, then fills only slot 0; further slots appear only when Setup is called for
    /// them.
    /// </summary>
    public void Initialize(EditBadgeProfile mgr, CosmeticItem entry)
    {
        this.manager = mgr;
        
        for (int i = 0; i < badgeButtons.Length; i++)
        {
            badgeButtons[i].gameObject.SetActive(false);
        }

        this.ids = new string[badgeButtons.Length];
        this.Setup(0, entry);
    }

    /// <summary>
    /// The slot holding the selected badge is drawn fully opaque and made non-clickable, every
    /// other slot is half transparent and clickable, so the same badge can't be chosen twice.
    /// </summary>
    public void setButtonActive(string currentBadge)
    {
        
        for (int i = 0; i < ids.Length; i++)
        {
            badgeButtons[i].interactable = ids[i] != currentBadge;
            badgeButtons[i].GetComponent<Image>().color = ids[i] == currentBadge ? new Color(1,1,1,1) : new Color(1, 1, 1, 0.5f);
        }
    }

    /// <summary>
    /// id is a slot index, not a badge id; it is mapped through ids to the badge's uniqueId.
    /// </summary>
    public void Click(int id)
    {
        manager.changeBadge(ids[id]);
    }

    public void Setup(int objIndex, CosmeticItem entry)
    {
        badgeImages[objIndex].sprite = entry.cosmeticSprite;
        ids[objIndex] = entry.uniqueId;
        badgeButtons[objIndex].gameObject.SetActive(true);
        badgeNumbers[objIndex].text = entry.cosmeticNumber.ToString();
    }
}

/// <summary>
/// Owns the badge and warcry element lists; the properties below reach playerData through manager,
/// so they only work after Setup has stored it.
/// </summary>
public class EditBadgeProfile : MonoBehaviour
{
    [SerializeField] private BadgeProfileUIElement badgeElementPrefab = null;
    [SerializeField] private RectTransform container = null;

    [SerializeField] private WarcryProfileUIElement warcryElementPrefab = null;
    [SerializeField] private RectTransform containerWarcry = null;

    public SpriteRenderer badgeImage;
    public Localize warcryText;
    public ToggleDisplay linkButton;
    private ProfilePopup manager;
    private List<BadgeProfileUIElement> currentBadges;
    private List<WarcryProfileUIElement> currentWarcries;

    private CardDeck currentDeck { get { return manager.manager.playerData.currentPlayerDeck; } }
    private CosmeticsData cosmeticsData { get { return manager.manager.playerData.cosmeticsData; } }
    private List<CosmeticItem> ownedCosmetics { get { return manager.manager.playerData.ownedCosmetics; } }

    /// <summary>
    /// Order matters: sorting first makes getBadges and getWarcries return items in cosmeticNumber
    /// order, and the containers must be filled before setBadgeData and setWarcryData, which walk
    /// currentBadges and currentWarcries.
    /// </summary>
    public void Setup(ProfilePopup manager)
    {
        this.manager = manager;
        ownedCosmetics.Sort((x, y) => x.cosmeticNumber.CompareTo(y.cosmeticNumber));
        FillInBadgesContainer(getBadges(), container);
        // The warcry filler ignores the container passed here and always fills containerWarcry.
        FillInWarcriesContainer(getWarcries(), container);

        setBadgeData();
        setWarcryData();

        UpdateLinkButton();
    }

    private void setBadgeData()
    {
        for (int i = 0; i < currentBadges.Count; i++)
        {
            currentBadges[i].setButtonActive(cosmeticsData.currentBadge);
        }

        // If the current badge id is not among owned cosmetics, badgeImage keeps whatever sprite
        // it had.
        CosmeticItem actualBadge = ownedCosmetics.Find(x => x.uniqueId == cosmeticsData.currentBadge);

        if (actualBadge != null)
        {
            badgeImage.sprite = actualBadge.cosmeticSprite;
        }
    }

    private void setWarcryData()
    {
        for (int i = 0; i < currentWarcries.Count; i++)
        {
            currentWarcries[i].setButtonActive(cosmeticsData.currentWarcry);
        }

        // The term is built from the warcry id, e.g. id "7" gives "Chat_Messages/warcry-7".
        warcryText.SetTerm("Chat_Messages/warcry-" + cosmeticsData.currentWarcry);
    }

    private List<CosmeticItem> getBadges()
    {
        List<CosmeticItem> badges = new List<CosmeticItem>();

        for (int i = 0; i < ownedCosmetics.Count; i++)
        {
            if(ownedCosmetics[i].type == CosmeticType.badge)
            {
                badges.Add(ownedCosmetics[i]);
            }
        }

        return badges;
    }

    private List<CosmeticItem> getWarcries()
    {
        List<CosmeticItem> badges = new List<CosmeticItem>();

        for (int i = 0; i < ownedCosmetics.Count; i++)
        {
            if (ownedCosmetics[i].type == CosmeticType.quote)
            {
                badges.Add(ownedCosmetics[i]);
            }
        }

        return badges;
    }

    /// <summary>
    /// Writes the new id into the shared cosmetics data before redrawing, since setBadgeData and
    /// UpdateLinkButton both read it from there.
    /// </summary>
    public void changeBadge(string newBadge)
    {
        manager.manager.PlaySound(MenuSounds.holoButton);

        cosmeticsData.currentBadge = newBadge;
        setBadgeData();
        manager.setNewBadge(newBadge);
        UpdateLinkButton();
    }

    public void changeWarcry(string id)
    {
        manager.manager.PlaySound(MenuSounds.holoButton);

        cosmeticsData.currentWarcry = id;
        setWarcryData();

        manager.setNewWarcry(id);
        UpdateLinkButton();
    }

    private void UpdateLinkButton()
    {
        // The link shows as on only when both the badge and the warcry match the deck; a match on
        // one alone shows off.
        UpdateToggleButton(linkButton, cosmeticsData.currentBadge == currentDeck.badgeId && cosmeticsData.currentWarcry == currentDeck.warcryId);
    }

    private void UpdateToggleButton(ToggleDisplay button, bool toggleOn)
    {
        string term = toggleOn ? "MainMenu/Profile/YES" : "MainMenu/Profile/NO";
        Sprite sprite = toggleOn ? manager.manager.menuSprites.onSprite : manager.manager.menuSprites.offSprite;

        button.Setup(toggleOn, term, sprite);
    }

    /// <summary>
    /// linkButton.toggled still holds the state from before this click: if linked, both deck ids
    /// are set to "" to unlink; otherwise the current pair is copied onto the deck.
    /// </summary>
    public void OnLinkClick()
    {
        if (linkButton.toggled)
        {
            currentDeck.badgeId = "";
            currentDeck.warcryId = "";
        }
        else
        {
            currentDeck.badgeId = cosmeticsData.currentBadge;
            currentDeck.warcryId = cosmeticsData.currentWarcry;
        }

        UpdateLinkButton();

        // The deck is flagged unsynced before the upload call so the upload treats it as pending.
        currentDeck.syncedToServer = false;
        manager.manager.playerData.UploadUnsyncedDeck(currentDeck, null);
    }

    /// <summary>
    /// Badges go two per element: an even index creates a new element in slot 0, an odd one fills
    /// slot 1 of the element at index / 2. Example: indices 0,1,2,3 give element A slots 0 and 1,
    /// then element B slots 0 and 1; an odd index therefore needs the previous even one to have run
    /// first.
    /// </summary>
    private RectTransform CreateEntry(CosmeticItem entry, Transform container, int index = -1)
    {
        BadgeProfileUIElement iconElement = null;

        if (index % 2 == 0)
        {
            iconElement = Instantiate(badgeElementPrefab);
            iconElement.gameObject.SetActive(true);
            iconElement.transform.SetParent(container, false);
            iconElement.transform.SetSiblingIndex(index);

            currentBadges.Add(iconElement);
            iconElement.Initialize(this, entry);
        }
        else
        {
            int realIndex = index / 2;
            iconElement = currentBadges[realIndex];
            iconElement.Setup(index % 2, entry);
        }

        return iconElement.GetComponent<RectTransform>();
    }

    private RectTransform CreateEntryWarcry(CosmeticItem entry, Transform container, int index = -1)
    {
        WarcryProfileUIElement iconElement = null;
        iconElement = Instantiate(warcryElementPrefab);


        iconElement.gameObject.SetActive(true);
        iconElement.transform.SetParent(container, false);
        iconElement.transform.SetSiblingIndex(index);

        currentWarcries.Add(iconElement);
        iconElement.Initialize(this, entry);

        return iconElement.GetComponent<RectTransform>();
    }

    private void FillInBadgesContainer(List<CosmeticItem> entries, RectTransform container)
    {
        // Destroy is deferred to the end of the frame, so childCount stays the same while this
        // loop runs.
        for (int i = 0; i < container.childCount; i++)
        {
            Destroy(container.GetChild(i).gameObject);
        }

        currentBadges = new List<BadgeProfileUIElement>();

        if (entries == null)
        {
            return;
        }

        int index = 0;
        foreach (CosmeticItem entry in entries)
        {
            this.CreateEntry(entry, container, index);
            index += 1;
        }
    }

    private void FillInWarcriesContainer(List<CosmeticItem> entries, RectTransform container)
    {
        for (int i = 0; i < containerWarcry.childCount; i++)
        {
            Destroy(containerWarcry.GetChild(i).gameObject);
        }

        currentWarcries = new List<WarcryProfileUIElement>();

        if (entries == null)
        {
            return;
        }

        int index = 0;
        foreach (CosmeticItem entry in entries)
        {
            this.CreateEntryWarcry(entry, containerWarcry, index);
            index += 1;
        }
    }
}
