/*
 * A row that offers guild creation instead of showing an existing guild. Its label shows a
 * translated title and a gold cost, and its ids are empty. ClickCreate grows the row and opens the
 * creation screen once the animation ends.
 */
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
public class GuildItemCreate : GuildItem
{
    public GuildItemCreate()
    {
    }

    public void Initialize(GuildsSearchMenu mgr)
    {
        guildLabel.text = LocalizationManager.GetTranslation("MainMenu/Guild/CreateLodge");
        spotsLabel.text = 100 + " <sprite name=Gold>";

        base.Initialize(mgr, string.Empty, string.Empty);
        // Recomputed after base.Initialize so a 6-unit growth replaces the base 1.8.
        originalSizeDelta = GetComponent<RectTransform>().sizeDelta;
        bigSizeDelta = GetComponent<RectTransform>().sizeDelta + new Vector2(0, 6f);
    }

    public void ClickCreate()
    {
        manager.hideOtherExtra(string.Empty);
        // CompleteOpen is attached with OnComplete, so the creation screen appears only after the
        // row has fully expanded.
        GetComponent<RectTransform>().DOSizeDelta(bigSizeDelta, .25f).OnUpdate(UpdateSizeChange).OnComplete(CompleteOpen);
    }

    private void CompleteOpen()
    {
        manager.manager.guildsMenu.DisplayGuildCreate();
    }
}
