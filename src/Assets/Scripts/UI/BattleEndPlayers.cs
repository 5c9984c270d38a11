/*
 * Fills one player's panel on the battle-end screen, choosing the own or the enemy result from the
 * same MatchResultData by isOwnPlayer. Setup writes name, clan, badges, stats and warcry, and
 * hides all three rank elements. SetRank and SetupSubRank then reveal them, so they must run after
 * Setup, or Setup hides them again.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class BattleEndPlayerData : MonoBehaviour
{
    [SerializeField] private SpriteRenderer badge;
    [SerializeField] private SpriteRenderer guildbadge;
    [SerializeField] private TextMeshPro nameText;
    [SerializeField] private TextMeshPro rankText;
    [SerializeField] private TextMeshPro subRankText;
    [SerializeField] private GameObject cantLoseRankText;
    [SerializeField] private TextMeshPro clanText;
    [SerializeField] private TextMeshPro troopsText;
    [SerializeField] private TextMeshPro tacticsText;
    [SerializeField] private TextMeshPro damageText;
    [SerializeField] private TextMeshPro quoteText;

    public void Setup(bool isOwnPlayer, MatchResultData matchResultData)
    {
        SpecificPlayerResult playerData = isOwnPlayer ? matchResultData.playerResultData : matchResultData.enemyResultData;

        // A null or empty player name falls back to the localized guest label.
        nameText.text = string.IsNullOrEmpty(playerData.playerName) ? LocalizationManager.GetTranslation("MenuLogin/Guest") : playerData.playerName;
        clanText.text = playerData.playerClanName;
        // The clan label is hidden when there is no clan name, so an empty line is never left
        // visible.
        clanText.gameObject.SetActive(!string.IsNullOrEmpty(playerData.playerClanName));
        guildbadge.sprite = playerData.guildBadge;
        troopsText.text = LocalizationManager.GetTranslation("Battle/BattleEnd/TroopsDead") + ": " + playerData.playerStats.enemyTroopsDied.ToString();
        tacticsText.text = LocalizationManager.GetTranslation("Battle/BattleEnd/Tactics") + ": " + playerData.playerStats.tacticsPlayed.ToString();
        damageText.text = LocalizationManager.GetTranslation("Battle/BattleEnd/DamageDone") + ": " + playerData.playerStats.damageDone.ToString();
        quoteText.text = playerData.playerWarcry;
        badge.sprite = playerData.playerBadge;

        // Rank elements start hidden and are only shown once the door animation calls SetRank or
        // SetupSubRank.
        rankText.gameObject.SetActive(false);
        subRankText.gameObject.SetActive(false);
        cantLoseRankText.SetActive(false);
    }

    public void SetRank(float newValue)
    {
        rankText.gameObject.SetActive(true);
        // Takes a float so a DOTween counter can drive it frame by frame; the value is rounded for
        // display, e.g. 1203.6 shows "1204".
        rankText.text = Mathf.RoundToInt(newValue).ToString();
    }

    public void SetupSubRank(bool isOwnPlayer, int startRank, int endRank, MatchResultData matchResultData)
    {
        subRankText.gameObject.SetActive(true);
        SpecificPlayerResult playerData = isOwnPlayer ? matchResultData.playerResultData : matchResultData.enemyResultData;
        // The delta comes from the selected player's own start and end ranks in the result data.
        if (playerData.endRank != playerData.startRank)
        {
            // Start 1200 and end 1220 give "(+20)"; start 1200 and end 1185 give "(" plus -15 plus
            // ")", i.e. "(-15)", because the minus sign comes from the number.
            subRankText.text = playerData.endRank >= playerData.startRank ? "(+" : "(";
            subRankText.text += (playerData.endRank - playerData.startRank) + ")";
        }
        else
        {
            subRankText.text = string.Empty;
            // With no rank change, the can't-lose note appears only on the own player's panel and
            // never after a draw.
            cantLoseRankText.SetActive(isOwnPlayer && matchResultData.battleWinner != BattleWinner.Draw);
        }
    }
}
