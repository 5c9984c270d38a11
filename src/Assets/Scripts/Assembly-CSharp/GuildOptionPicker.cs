/*
 * Opens a picker grid of guild regions or, for the badge types, guild badges, identified by index
 * into the sprite arrays. Setup builds the index list, shows the background only for badges and
 * rebuilds the container. Each SelectableItem holds four consecutive entries. Choosing or closing
 * reports back to the owning GuildSubMenu with the selection type.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildOptionPicker : MonoBehaviour
{
    [SerializeField]
    private SelectableItem itemElementPrefab;
    [SerializeField]
    private RectTransform leaderboardContainer;
    
    public ButtonSounds buttonSound;
    public GuildSubMenu manager;
    
    public GameObject bg;

    private List<SelectableItem> createdObjects;
    private GuildObjectSelectionType objectType;
    
    public void ChangeSelectableItem(int itemIndex)
    {
        // Sends the chosen index with the stored type so the owner knows what was picked.
        this.manager.manager.manager.PlaySound(MenuSounds.holoButton);
        manager.CloseObjectSelectionMenu(itemIndex, this.objectType);
    }

    public void Setup(GuildSubMenu manager, GuildObjectSelectionType type = GuildObjectSelectionType.NoType)
    {
        this.manager = manager;
        this.objectType = type;
        
        // Starts with region indices and replaces them with badge indices for the two badge types.
        var items = new List<int>();
        for (int i = 0; i < manager.guildSprites.regions.Length; i++)
        {
            items.Add(i);
        }
        if (type == GuildObjectSelectionType.Badge ||
            type == GuildObjectSelectionType.BadgeEdit)
        {
            items = new List<int>();
            for (var i = 0; i < manager.guildSprites.badges.Length; i++)
            {
                items.Add(i);
            }
        }

        this.bg.gameObject.SetActive(type == GuildObjectSelectionType.Badge ||
                                     type == GuildObjectSelectionType.BadgeEdit);
        
        this.FillInLeaderboardContainer(items, this.leaderboardContainer);
    }
    
    
    /// <summary>
    /// Groups entries in fours: an index divisible by 4 creates a new item holding the entry, and
    /// other entries go into slot index%4 of item index/4. For example, index 6 fills slot 2 of
    /// item 1.
    /// </summary>
    private void CreateEntry(int entry, Transform container, int index = -1)
    {
        SelectableItem guildEntry = null;
        if (index%4 == 0) {
            guildEntry = Instantiate(this.itemElementPrefab);
            guildEntry.gameObject.SetActive(true);
            guildEntry.transform.SetParent(container, false);
            guildEntry.transform.SetSiblingIndex(index);
            this.createdObjects.Add(guildEntry);
            guildEntry.Initialize(this, entry, this.objectType);
            return;
        }

        var itemIndex = index / 4;
        guildEntry = this.createdObjects[itemIndex];
        guildEntry.Setup(index%4, entry, this.objectType);
    }

    private void FillInLeaderboardContainer(List<int> entries, RectTransform container)
    {
        // Destroy is deferred, so childCount stays fixed while this loop runs.
        for (int i = 0; i < container.childCount; i++)
        {
            Destroy(container.GetChild(i).gameObject);
        }
        createdObjects = new List<SelectableItem>();
        
        if (entries == null)
        {
            return;
        }
        
        int index = 0;
        foreach (var entry in entries)
        {
            CreateEntry(entry, container, index);
            index++;
        }
    }

    public void ClickClose()
    {
        if (this.objectType != GuildObjectSelectionType.NoType)
        {
            // -1 tells the owner no item was chosen.
            manager.CloseObjectSelectionMenu(-1, this.objectType);
        }
        else
        {
            manager.CloseObjectSelectionMenu(-1, GuildObjectSelectionType.NoType);
        }
    }
}
