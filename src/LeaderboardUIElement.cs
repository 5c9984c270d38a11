/*
 * Fills one leaderboard row for either a player or a clan from values the caller passes in. Both
 * entry points write the name, position and stat texts. Both choose the background tint by whether
 * the row belongs to the local player or to the player's clan.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUIElement : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI userLabel;

    [SerializeField]
    private TextMeshProUGUI positionLabel;

    [SerializeField]
    private TextMeshProUGUI rankLabel;

    [SerializeField]
    private Image bg;

    [SerializeField]
    private Image badgeImage;

    [SerializeField]
    private Color normalColor;

    [SerializeField]
    private Color ownColor;

    public LeaderboardUIElement()
    {
    }

    public void Initialize(string userName, int position, string rank, bool isPlayer)
    {
        // A null or empty name shows the localized guest label rather than a blank row.
        if (string.IsNullOrEmpty(userName))
        {
            this.userLabel.text = LocalizationManager.GetTranslation("MenuLogin/Guest", true, 0, true, false, null, null);
        }
        else
        {
            this.userLabel.text = userName;
        }
        this.rankLabel.text = rank;
        this.positionLabel.text = position.ToString();
        this.bg.color = (!isPlayer ? this.normalColor : this.ownColor);
        // Player rows hide the badge, so an element first set up as a clan row does not keep a
        // stale badge.
        this.badgeImage.gameObject.SetActive(false);
    }

    public void InitializeClanItem(string clanName, string statValue, string clanId, Sprite badgeSpr, int position, bool isPlayerClan)
    {
        this.userLabel.text = clanName;
        this.rankLabel.text = statValue;
        this.badgeImage.gameObject.SetActive(true);
        this.badgeImage.sprite = badgeSpr;
        this.positionLabel.text = position.ToString();
        this.bg.color = (!isPlayerClan ? this.normalColor : this.ownColor);
    }
}
