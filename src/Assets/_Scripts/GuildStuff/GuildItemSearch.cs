/*
 * A row for a guild that comes from a search, a leaderboard listing or an invite. Each public
 * Initialize overload turns its source into the same arguments for the private Initialize, which
 * sets the background, labels and sprites. A spot value of -1 means the count is unknown.
 * ClickJoin hands the clanId, the invite flag and the spot count to the guild menu.
 */
using PlayFab.ClientModels;
using UnityEngine;

public class GuildItemSearch : GuildItem
{

    public GameObject bgNormal;
    public GameObject bgInvite;
    private void Initialize(GuildsSearchMenu mgr, string guildName, int spots, string clanid, string associatedId, int badgeId, int regionId, string description, bool isInvite = false)
    {
        bgNormal.SetActive(!isInvite);
        bgInvite.SetActive(isInvite);
        guildLabel.text = guildName;
        spotsLeft = spots;
        // Stored before base Initialize; Click later reads it to choose the invite lookup path.
        this.isInvite = isInvite;
        Initialize(mgr, clanid, associatedId);
        // For example, -1 spots gives "?/" followed by the maximum.
        if (spotsLeft < 0) //no space left or not available info
        {
            spotsLabel.text = "?/" + GameStaticData.guildMaxUsers;
        }
        else
        {
            int playersInGuild = GameStaticData.guildMaxUsers - spotsLeft;
            spotsLabel.text = playersInGuild + "/" + GameStaticData.guildMaxUsers;
        }

        // The placeholder stays until Click fetches the score.
        rankLabel.text = "...";
        descLabel.text = description;
        badgeImage.sprite = guildsMenu.guildSprites.GetGuildBadge(badgeId);
        regionImage.sprite = guildsMenu.guildSprites.GetGuildRegion(regionId);
    }

    public void Initialize(GuildsSearchMenu mgr, GuildDataFirebase entry, PlayerLeaderboardEntry searchEntry)
    {
        // Without a search entry, spots become -1, so the label shows "?".
        int spots = searchEntry != null ? searchEntry.StatValue : -1;
        Initialize(mgr, entry.name, spots, entry.id, entry.associateId, entry.badge, entry.region, entry.description, false);
    }

    public void Initialize(GuildsSearchMenu mgr, Invite inviteEntry)
    {
        var name = inviteEntry.name;
        var teamId = inviteEntry.guildID;
        var badge = inviteEntry.badgeId;
        var region = inviteEntry.region;
        var description = inviteEntry.description;
            
        // Invites always start with -1 spots; the real count is fetched on click through the
        // invite path.
        Initialize(mgr, name, -1, teamId, inviteEntry.associatedId, badge, region, description,true);
    }

    public void Initialize(GuildsSearchMenu mgr, PlayerLeaderboardEntry entry)
    {
        string name = string.Empty;
        string id = string.Empty;
        var badge = 0;
        var region = 0;
        var description = string.Empty;
        var spotsLeft = entry.StatValue;
        // The guild name, id, badge, region and description come from the profile tags; the
        // entry's PlayFabId becomes associatedId.
        GameStaticData.FillClanTagsData(entry.Profile.Tags, out name, out id, out badge, out region, out description);

        Initialize(mgr, name, spotsLeft, id, entry.PlayFabId, badge, region, description);
    }

    public void ClickJoin()
    {
        gameMenuManager.PlaySound(MenuSounds.holoButton);
        // For invite rows spotsLeft may still be -1 if the row was never expanded.
        guildsMenu.JoinGuild(clanId, isInvite, spotsLeft);
    }
  
}
