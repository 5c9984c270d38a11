/*
 * Builds the guild browser list, reusing item objects between repaints. Slot 0 always holds the
 * create-guild item. With an empty filter, the list shows invites and then PlayFab leaderboard
 * guilds. With filter text, it shows Firebase guild data matched by name, access, title and
 * region. Both data loads are asynchronous: their callbacks set refreshGuildList, and Update
 * repaints on a later frame. After each repaint, a coroutine moves the container back to the
 * position recorded in Setup.
 */
using System;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class GuildsSearchMenu : MonoBehaviour
{
    [SerializeField]
    private GuildItemSearch itemSearchElementPrefab;
    [SerializeField]
    private GuildItemCreate itemCreateElementPrefab;
    [SerializeField]
    private RectTransform guildTransformContainer;
    
    public ButtonSounds buttonSound;
    private string currentClanId;
    private string guildSearchType;

    public GuildMenuManager manager;
    public InputField filterTextInput;
    public TextMeshPro filterText;
    
    public GameObject filterButton;
    
    /// <summary>
    /// Region filter. 0 means every region; a positive value selects the "ClanSpots" leaderboard
    /// suffix and the matching Firebase region.
    /// </summary>
    private int searchRegion;
    /// <summary>
    /// Index 0 is the create-guild item. Indexes from 1 are GuildItemSearch objects that are
    /// re-initialised on each repaint and hidden when there are more slots than entries.
    /// </summary>
    private List<GuildItem> listGuildItems;
    
    private Vector2 transformOriginalPosition;
    /// <summary>
    /// Set from async callbacks so that the repaint runs from Update rather than inside the
    /// callback.
    /// </summary>
    private bool refreshGuildList;
    /// <summary>
    /// Cleared when the first Firebase request is sent, not when it answers, so later repaints do
    /// not send it again.
    /// </summary>
    private bool firebaseDataPending = true;

    public void Setup(GuildMenuManager manager)
    {
        this.manager = manager;
        filterTextInput.gameObject.SetActive(true);
        filterText.gameObject.SetActive(true);
        filterButton.gameObject.SetActive(true);

        // Runs once per component, so the create entry becomes listGuildItems[0], which later code
        // expects at that index.
        if (listGuildItems == null)
        {
            listGuildItems = new List<GuildItem>();
            CreateEntryCreateGuild(guildTransformContainer, 0);
        }

        // Saved so that SetGuildTransformOriginPosition can restore it after each repaint.
        transformOriginalPosition = guildTransformContainer.position;

        listGuildItems[0].ResetSize();

        // Uses the region remembered from the last ReloadGuilds call; on the first call this is 0.
        ReloadGuilds(searchRegion);
    }

    public void ReloadGuilds(int newRegion)
    {
        this.searchRegion = newRegion;
        UpdateGuildsListFromPlayfab(newRegion);

        // Draws at once from the current guildEntries, which may be empty or from an older region.
        // The fresh leaderboard comes back later through refreshGuildList.
        RepaintGuildList();
    }
    
    private string GetRegionString(int regionCode)
    {
        // For example, 3 gives "ClanSpots3", while 0 or a negative value gives "ClanSpots".
        return regionCode > 0
            ? "ClanSpots" + regionCode
            : "ClanSpots";
    }
    
    private void UpdateGuildsListFromPlayfab(int regionCode)
    {
        PlayerDataManager.singletonManager.GetGuildSearch(entries =>
        {
            // Unity's overloaded null check is true once this component has been destroyed.
            if (this == null)
            {
                // delayed callback after leaving menu
                return;
            }
            refreshGuildList = true;
            guildEntries = this.GetActiveGuilds(entries);
        }, GetRegionString(regionCode));
    }

    private void UpdateGuildsListFromFirebase()
    {
        firebaseDataPending = false;
        manager.playerData.firebaseDataManager.GetGuildsData(success =>
        {
            if (this == null)
            {
                // delayed callback after leaving menu
                return;
            }
            // Repaints only if a filter is still typed; otherwise the Firebase data is simply kept
            // for later.
            if (success && !string.IsNullOrEmpty(filterTextInput.text))
            {
                refreshGuildList = true;
            }
        });
    }
    
    /// <summary>
    /// Keeps entries whose last login is later than LoginActiveDateTime and whose StatValue is
    /// positive. If fewer than 3 remain, the whole input list is returned instead. For example, 10
    /// entries with 2 active gives all 10 back.
    /// </summary>
    private List<PlayerLeaderboardEntry> GetActiveGuilds(List<PlayerLeaderboardEntry> entries)
    {
        List<PlayerLeaderboardEntry> filtered = new List<PlayerLeaderboardEntry>();
        for (var i = 0; i < entries.Count; i++)
        {
            if (entries[i].Profile.LastLogin.Value.CompareTo(this.manager.playerData.LoginActiveDateTime()) > 0 &&
                entries[i].StatValue > 0)
            {
                filtered.Add(entries[i]);
            }
        }
        
        if (filtered.Count < 3)
        {
            filtered = entries;
        }
        return filtered;
    }

    private void CreateInviteEntry(Transform container, int index, Invite entry)
    {
        var guildItem = CreateBaseGuildItemSearch(container, index);
        guildItem.Initialize(this, entry);
        this.listGuildItems.Add(guildItem);
    }
    
    private void CreateGuildEntry(PlayerLeaderboardEntry entry, Transform container, int index)
    {
        var guildItem = CreateBaseGuildItemSearch(container, index);
        guildItem.Initialize(this, entry);
        this.listGuildItems.Add(guildItem);
    }
    
    private void CreateEntryCreateGuild(Transform container, int index = -1)
    {
        GuildItemCreate itemCreate = null;
        itemCreate = Instantiate(this.itemCreateElementPrefab);
        itemCreate.gameObject.SetActive(true);
        itemCreate.transform.SetParent(container, false);
        itemCreate.transform.localScale = Vector3.one;
        // Index 0 puts the create item first among the container's children.
        itemCreate.transform.SetSiblingIndex(index);
        itemCreate.Initialize(this);
        this.listGuildItems.Add(itemCreate);
    }

    private void CreateEntryFirebase(GuildDataFirebase entry, Transform container, int index = -1)
    {
        var guildItem = CreateBaseGuildItemSearch(container, index);

        // Finds the leaderboard row for this Firebase guild by PlayFabId; it is null when the
        // latest PlayFab list has no such guild.
        var leaderboardEntry = this.guildEntries.Find(x => x.PlayFabId == entry.associateId);
        guildItem.Initialize(this, entry, leaderboardEntry);
        this.listGuildItems.Add(guildItem);
    }

    private GuildItemSearch CreateBaseGuildItemSearch(Transform container, int index)
    {
        GuildItemSearch itemSearch = null;
        itemSearch = Instantiate(this.itemSearchElementPrefab);
        itemSearch.gameObject.SetActive(true);
        itemSearch.transform.SetParent(container, false);
        itemSearch.transform.localScale = Vector3.one;
        itemSearch.transform.SetSiblingIndex(index);
        return itemSearch;
    }
    
    /// <summary>
    /// Collapses the open extra content of every item except the one with the given clanId. Slot 0,
    /// the create item, is never touched.
    /// </summary>
    public void hideOtherExtra(string clanid)
    {
        for (int i = 0; i < listGuildItems.Count; i++)
        {
            if (listGuildItems[i].clanId != clanid && i != 0 && listGuildItems[i].extraGuildContent.activeSelf)
            {
                listGuildItems[i].removeExtraContent();
            }
        }
    }

    private void FillInSearchContainer(List<PlayerLeaderboardEntry> entries, List<Invite> invitesEntries, RectTransform container)
    {
        // Filtered searches are drawn by FillInSearchContainerWithInput instead.
        if (!string.IsNullOrEmpty(filterTextInput.text))
        {
            return;
        }
        // Starts at 1 so the create-guild item in slot 0 is never overwritten.
        int listIndex = 1;
        if (invitesEntries != null)
        {
            // Invites are placed before leaderboard guilds, so they appear at the top.
            foreach(var entry in invitesEntries)
            {
                if (listIndex < listGuildItems.Count)
                {
                    // Reuses an existing slot; the cast relies on every slot after 0 being a
                    // GuildItemSearch.
                    listGuildItems[listIndex].gameObject.SetActive(true);
                    ((GuildItemSearch)listGuildItems[listIndex]).Initialize(this, entry);
                }
                else
                {
                    CreateInviteEntry(container, listIndex, entry);
                }
                listIndex++;
            }
        }
        if (entries != null)
        {
            for(var i = 0; i < entries.Count; i++)
            {
                // Guilds with a zero stat value are skipped and use no slot.
                if (entries[i].StatValue == 0)
                {
                    continue;
                }
                var entry = entries[i];
                if (listIndex < listGuildItems.Count)
                {
                    listGuildItems[listIndex].gameObject.SetActive(true);
                    listGuildItems[listIndex].ResetSize();
                    ((GuildItemSearch)listGuildItems[listIndex]).Initialize(this, entry);
                }
                else
                {
                    CreateGuildEntry(entry, container, listIndex);
                }
                listIndex++;
            }
        }

        // Hides surplus slots left from an earlier, longer list. For example, 8 slots with 5
        // entries leaves listIndex at 6, so slots 6 and 7 are hidden.
        if (listIndex < this.listGuildItems.Count)
        {
            for (int i = listIndex; i < this.listGuildItems.Count; i++)
            {
                this.listGuildItems[i].gameObject.SetActive(false);
            }
        }
    }

    private void FillInSearchContainerWithInput(List<GuildDataFirebase> entries, RectTransform container)
    {
        CustomDebug.Log("FillInSearchContainerWithInput");
        // Mirrors the guard in FillInSearchContainer; an empty filter belongs to that method.
        if (string.IsNullOrEmpty(filterTextInput.text))
        {
            return;
        }
        int listIndex = 1;
        if (entries != null)
        {
            for(var i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                
                CustomDebug.Log($"Entry {entry.name}, id {entry.associateId}");
                if (listIndex < listGuildItems.Count)
                {
                    // lEntry is null when the guild has no row in the current PlayFab list.
                    PlayerLeaderboardEntry lEntry = this.guildEntries.Find(x => x.PlayFabId == entry.associateId);
                    listGuildItems[listIndex].gameObject.SetActive(true);
                    listGuildItems[listIndex].ResetSize();
                    ((GuildItemSearch)listGuildItems[listIndex]).Initialize(this, entry, lEntry);
                }
                else
                {
                    CreateEntryFirebase(entry, container, listIndex);
                }
                listIndex++;
            }
        }
        if (listIndex < listGuildItems.Count)
        {
            for (int i = listIndex; i < listGuildItems.Count; i++)
            {
                listGuildItems[i].gameObject.SetActive(false);
            }
        }
    }

    public void RepaintGuildList()
    {
        if (string.IsNullOrEmpty(filterTextInput.text))
        {
            FillInSearchContainer(guildEntries, this.manager.playerData.guildInvites, guildTransformContainer);
        }
        else
        {
            // The first filtered repaint only starts the Firebase load; the visible list stays
            // unchanged until the callback sets refreshGuildList.
            if (firebaseDataPending)
            {
                UpdateGuildsListFromFirebase();
            }
            else
            {
                List<GuildDataFirebase> filtered = new List<GuildDataFirebase>();
                if (manager.playerData.firebaseDataManager == null || manager.playerData.firebaseDataManager.allGuildData == null)
                {
                    // Returning here skips the position-restoring coroutine as well.
                    return;
                }
                for (var i = 0; i < manager.playerData.firebaseDataManager.allGuildData.Count; i++)
                {
                    var data = manager.playerData.firebaseDataManager.allGuildData[i];
                    if (GuildShouldBeIncluded(data, filterTextInput.text))
                    {
                        filtered.Add(data);
                    }
                }
                FillInSearchContainerWithInput(filtered, guildTransformContainer);
            }
        }

        base.StartCoroutine(SetGuildTransformOriginPosition());
    }

    private bool GuildShouldBeIncluded(GuildDataFirebase guildDataFromFirebase, string inputText)
    {
        // Case-insensitive substring match on the guild name against the current filter text.
        if (guildDataFromFirebase.name.ToLower().IndexOf(filterTextInput.text.ToLower()) < 0)
        {
            return false;
        }
        // Only guilds with access 0 are listed.
        if (guildDataFromFirebase.access != 0)
        {
            return false;
        }
        // Guilds with no titleId are accepted; otherwise it must equal the running PlayFab title.
        if (!string.IsNullOrEmpty(guildDataFromFirebase.titleId) &&
            guildDataFromFirebase.titleId != PlayFabSettings.TitleId)
        {
            return false;
        }

        // With searchRegion 2, a guild in region 2 passes and region 3 fails.
        if (searchRegion > 0 && guildDataFromFirebase.region != searchRegion)
        {
            return false;
        }

        // With any non-zero searchRegion, guilds in region 0 are rejected; with searchRegion 0,
        // every region passes.
        if (searchRegion != 0 && guildDataFromFirebase.region == 0)
        {
            return false;
        }

        return true;
    }

    private IEnumerator SetGuildTransformOriginPosition()
    {
        // Waits until the current frame has ended before putting the container back at the
        // position recorded in Setup.
        yield return new WaitForEndOfFrame();
        this.guildTransformContainer.transform.position = transformOriginalPosition;
    }

    private void Update()
    {
        if (this.filterTextInput.gameObject.activeSelf)
        {
            // Copies the input text into the TextMeshPro label each frame while the input is
            // active.
            this.filterText.text = this.filterTextInput.text;
        }

        if (refreshGuildList)
        {
            this.RepaintGuildList();
            // Cleared after the repaint. A callback that arrives later sets it again, and the list
            // is redrawn on the next frame.
            this.refreshGuildList = false;
        }
    }

    /// <summary>
    /// Latest PlayFab result after GetActiveGuilds. It starts empty so that Find and the unfiltered
    /// fill work before the first response arrives.
    /// </summary>
    public List<PlayerLeaderboardEntry> guildEntries = new List<PlayerLeaderboardEntry>();
}
