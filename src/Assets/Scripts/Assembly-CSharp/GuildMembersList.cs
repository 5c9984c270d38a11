/*
 * Shows a guild's members as a list of reusable rows, ordered with members who want a practice
 * match first and then by rating, highest first. RefreshMembers takes the member list from the
 * guild group data, builds the practice lookup, sorts the list in place and fills the container.
 * Rows are reused by position, new ones are created only past the existing count, and leftover
 * rows are destroyed. Later calls that change status or practice either re-fill from the stored
 * order or update one row by member id.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GuildMembersList : MonoBehaviour
{
    [SerializeField]
    private GuildMemberItem itemElementPrefab;
    
    public RectTransform leaderboardContainer;
    public ButtonSounds buttonSound;
    public GuildMenuManager manager;
	
	/// <summary>
	/// Rows in display order; memberItems[i] shows sortedMembers[i] after each fill.
	/// </summary>
	private List<GuildMemberItem> memberItems = new List<GuildMemberItem>();
    private List<GuildMember> sortedMembers;
    /// <summary>
    /// Member id to whether that member has a practice request; SortByPractice reads it, so it must
    /// be rebuilt before each sort.
    /// </summary>
    private Dictionary<string, bool> membersWantingPracticeList;
    private bool started;

    private SharedGroupData guildGroupData => manager.playerData.guildGroupData;

    public void SetManager(GuildMenuManager manager)
    {
        this.manager = manager;
    }

    public void Setup(GuildMenuManager manager)
    {
        started = true;
        this.manager = manager;
        RefreshMembers();
    }

    /// <summary>
    /// Re-fills the rows in the current order so each row picks up fresh chat states; does nothing
    /// outside a guild, and a null list is ignored by the fill.
    /// </summary>
    public void RefreshStatus()
    {
        if (!manager.playerData.isInGuild)
            return;
        FillInMembersContainer(sortedMembers);
    }

    /// <summary>
    /// Moves the member to the front of the order, marks the row currently matched to that id, then
    /// re-fills so rows follow the new order; an unknown id leaves the order unchanged.
    /// </summary>
    public void SetMemberOfferingPractice(string playerId)
    {
        for (int i = 0; i < sortedMembers.Count; i++)
        {
            if (sortedMembers[i].id == playerId)
            {
                GuildMember item = sortedMembers[i];
                sortedMembers.RemoveAt(i);
                sortedMembers.Insert(0, item);
                break;
            }
        }
        for (int j = 0; j < memberItems.Count; j++)
        {
            if (memberItems[j].guildMember.id == playerId)
            {
                memberItems[j].SetOfferingPractice();
                break;
            }
        }
        FillInMembersContainer(sortedMembers);
    }
    
	/// <summary>
	/// The flag tells the row whether it belongs to the local player.
	/// </summary>
	public void UpdateMemberStatus(string playerId, ChatPlayerStatus chatPlayerStatus)
    {
        for (int i = 0; i < memberItems.Count; i++)
        {
            if (memberItems[i].guildMember.id == playerId)
            {
                memberItems[i].UpdateChatStatusColor(playerId == manager.playerData.playFabId, chatPlayerStatus);
                break;
            }
        }
    }
    
	/// <summary>
	/// Reuses the row at this position when one exists; otherwise it creates one, sets it up and
	/// appends it. The sibling index keeps on-screen order equal to list order.
	/// </summary>
	private void CreateEntryMember(GuildMember memberEntry, Transform container, ChatPlayerStatus defaultState, int index)
    {
        GuildMemberItem guildMemberItem = (index < memberItems.Count) ? memberItems[index] : null;
        bool isMe = memberEntry.id == manager.playerData.playFabId;
        ChatPlayerStatus playerState = GetPlayerState(defaultState, isMe, memberEntry.id);
        if (guildMemberItem == null)
        {
            guildMemberItem = Instantiate(itemElementPrefab);
            guildMemberItem.gameObject.SetActive(true);
            guildMemberItem.transform.SetParent(container, false);
            guildMemberItem.transform.localScale = Vector3.one;
            guildMemberItem.transform.SetSiblingIndex(index);
            guildMemberItem.Setup(manager.guildsMenu, memberEntry, playerState);
            memberItems.Add(guildMemberItem);
            return;
        }

        guildMemberItem.transform.SetSiblingIndex(index);
        guildMemberItem.SetMemberItemData(memberEntry, playerState);
    }

    /// <summary>
    /// Falls back to defaultState when the chat state table is missing or lacks the member; the
    /// local player counts as Connected whenever the table has their id.
    /// </summary>
    private ChatPlayerStatus GetPlayerState(ChatPlayerStatus defaultState, bool isMe, string memberId)
    {
        var returnState = defaultState;

        if (manager.playerData.chatGlobalManager.lodgeFriendStates == null)
        {
            CustomDebug.LogWarning("ChatGlobalManager.instance.states == null");
        }

        if (manager.playerData.chatGlobalManager.lodgeFriendStates != null &&
            manager.playerData.chatGlobalManager.lodgeFriendStates.ContainsKey(memberId))
        {
            returnState = isMe ? ChatPlayerStatus.Connected : manager.playerData.chatGlobalManager.lodgeFriendStates[memberId];
        }
        return returnState;
    }

    /// <summary>
    /// Rows are matched to entries by position: with 5 rows and 3 entries, rows 0 to 2 are refilled
    /// and rows 4 and 3 are destroyed.
    /// </summary>
    private void FillInMembersContainer(List<GuildMember> entries)
    {
        if (entries == null)
        {
            return;
        }
        int shownCount = 0;
        foreach (var guildMember in entries)
        {
            CreateEntryMember(guildMember, leaderboardContainer, ChatPlayerStatus.Default, shownCount);
            shownCount++;
        }
		
		// Walks backwards so RemoveAt never shifts an index still to be visited.
		for (int i = memberItems.Count - 1; i >= shownCount; i--)
        {
            Destroy(memberItems[i].gameObject);
            memberItems.RemoveAt(i);
        }
    }
    
	public void RemovePlayerPracticeState(string playerId)
    {
        for (int i = 0; i < memberItems.Count; i++)
        {
            if (memberItems[i].guildMember.id == playerId)
            {
                memberItems[i].RemovePractice();
                break;
            }
        }
    }

    public void ResetMembersSize()
    {
        for (int i = 0; i < memberItems.Count; i++)
        {
            memberItems[i].ResetSize();
        }
    }

    public void ResetPractice()
    {
        for (int i = 0; i < memberItems.Count; i++)
        {
            memberItems[i].RemovePractice();
        }
    }

    /// <summary>
    /// When guild data is present, the list is the guild data's own members list, so the sort below
    /// also reorders that list.
    /// </summary>
    public void RefreshMembers()
    {
        this.sortedMembers = new List<GuildMember>();
        if (guildGroupData != null && guildGroupData.membersData != null && guildGroupData.membersData.members != null)
        {
            this.sortedMembers = guildGroupData.membersData.members;
        }
        this.SetSortedMembers();
        this.FillInMembersContainer(this.sortedMembers);
    }

    private void SetSortedMembers()
    {
        // For a duplicated id only the first entry is recorded; both copies get the same value,
        // since the lookup is by id.
        this.membersWantingPracticeList = new Dictionary<string, bool>();
        for (int i = 0; i < this.sortedMembers.Count; i++)
        {
            bool wantsPractice = this.manager.playerData.practiceMatchesList.Find((ChatMessageData x) => x.playerId == this.sortedMembers[i].id) != null;
            if (!this.membersWantingPracticeList.ContainsKey(this.sortedMembers[i].id))
            {
                this.membersWantingPracticeList.Add(this.sortedMembers[i].id, wantsPractice);
            }
            else
            {
                CustomDebug.LogWarning("Duplicated members in guild");
            }
        }
        // The second sort alone sets the final order because its ties fall back to rating.
        // Example: A wants practice with rating 900, B does not with rating 1200, and C does not
        // with rating 1000. The order is A, B, C.
        this.sortedMembers.Sort(new Comparison<GuildMember>(this.SortByRating));
        this.sortedMembers.Sort(new Comparison<GuildMember>(this.SortByPractice));
    }

    /// <summary>
    /// Descending by rating: a higher-rated b returns positive, so b sorts first.
    /// </summary>
    private int SortByRating(GuildMember a, GuildMember b)
    {
        return b.rating.CompareTo(a.rating);
    }

    private int SortByPractice(GuildMember a, GuildMember b)
    {
        if (this.membersWantingPracticeList[a.id] && !this.membersWantingPracticeList[b.id])
        {
            return -1;
        }
        if (this.membersWantingPracticeList[b.id] && !this.membersWantingPracticeList[a.id])
        {
            return 1;
        }
        return this.SortByRating(a, b);
    }
}
