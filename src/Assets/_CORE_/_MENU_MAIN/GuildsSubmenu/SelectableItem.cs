/*
 * Shows a row of guild region or badge images and forwards clicks to a GuildOptionPicker.
 * Initialize hides every image, fills slot 0 with entry and keeps entry as the base, so with entry
 * 8 a click on slot 2 selects 10.
 */
using UnityEngine;
using UnityEngine.UI;


public class SelectableItem : MonoBehaviour
{

    [SerializeField] Image[] selectableImages;
    private GuildOptionPicker manager;
    private int bIdBase;
    public void Initialize(GuildOptionPicker mgr, int entry, GuildObjectSelectionType type = GuildObjectSelectionType.NoType)
    {
        manager = mgr;
        for (int i = 0; i < selectableImages.Length; i++)
        {
            selectableImages[i].gameObject.SetActive(false);
        }

        Setup(0,entry, type);
        bIdBase = entry;
    }

    public void Click(int id)
    {
        manager.ChangeSelectableItem(bIdBase + id);
    }

    public void Setup(int objIndex, int entry, GuildObjectSelectionType type = GuildObjectSelectionType.NoType)
    {
        // NoType, Region and RegionEdit draw region sprites, and every other type draws a badge.
        if (type == GuildObjectSelectionType.NoType || type == GuildObjectSelectionType.RegionEdit || type == GuildObjectSelectionType.Region)
        {
            selectableImages[objIndex].sprite = manager.manager.guildSprites.GetGuildRegion(entry);
        }
        else
        {
            selectableImages[objIndex].sprite = manager.manager.guildSprites.GetGuildBadge(entry);
        }
        selectableImages[objIndex].gameObject.SetActive(true);
    }

}
