/*
 * Fills one battle log row from a BattleLogMatch: names, localized hero names, experience, level,
 * and a result label whose text and font material follow win, lose or draw. The row keeps the
 * enemy id so its buttons can open the enemy's profile, add the enemy as a friend through player
 * data, or ask the manager to replay the recording. A profileCanClick flag blocks repeated profile
 * clicks until the profile request ends.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class BattleLogUIElement : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI ownName;
    [SerializeField] TextMeshProUGUI enemyName;

    [SerializeField] TextMeshProUGUI ownHeroName;
    [SerializeField] TextMeshProUGUI ownMatchType;
    [SerializeField] TextMeshProUGUI enemyHeroName;
    [SerializeField] TextMeshProUGUI enemyMatchType;

    [SerializeField] TextMeshProUGUI ownExpGain;
    [SerializeField] TextMeshProUGUI enemyExpGain;
    [SerializeField] TextMeshProUGUI ownTotalExp;
    [SerializeField] TextMeshProUGUI enemyTotalExp;
    [SerializeField] TextMeshProUGUI ownLevel;

    [SerializeField] TextMeshProUGUI resultText;

    public Image addFriendImage;
    public Button addFriendButton;

    public Material fontRed;
    public Material fontGreen;
    public Material fontYellow;

    /// <summary>
    /// Checked against the friend list and the text AI, and passed to the profile and friend calls.
    /// </summary>
    string enemyPlayfabId;

    GameMenuManager manager;
    BattleLogMatch matchData;

    /// <summary>
    /// Cleared while a profile request is running and set again when it ends; ClickAddFriend also
    /// checks it.
    /// </summary>
    bool profileCanClick = true;

    public void Initialize(GameMenuManager mgr, BattleLogMatch matchData)
    {
        manager = mgr;
        this.matchData = matchData;

        enemyPlayfabId = matchData.enemyId;

        //Populate data
        // Match result
        string plus = matchData.matchWin ? "+" : string.Empty;
        string minus = matchData.matchWin ? string.Empty : "+";

        // Player name and card
        ownName.text = matchData.ownName;
        enemyName.text = matchData.enemyName;
        ownName.text = matchData.ownName;
        ownHeroName.text = I2.Loc.LocalizationManager.GetTranslation("Card_Name/" + matchData.ownHeroName);
        enemyHeroName.text = I2.Loc.LocalizationManager.GetTranslation("Card_Name/" + matchData.enemyHeroName);

        // Exp gain
        ownExpGain.text = plus + matchData.ownExp.ToString();
        enemyExpGain.text = minus + matchData.enemyExp.ToString();
        ownTotalExp.text = matchData.ownTotalExp.ToString();
        enemyTotalExp.text = matchData.enemyTotalExp.ToString();
        // The stored level goes through the global vars' GetHeroLevel before it is shown.
        ownLevel.text = manager.globalVars.GetHeroLevel(matchData.ownLevel).ToString();

        // Win is checked first, so a match flagged as both win and lose shows Win, and a match
        // with neither flag shows Draw.
        resultText.text = matchData.matchWin ? I2.Loc.LocalizationManager.GetTranslation("MainMenu/BattleLog/Win") : matchData.matchLose ? I2.Loc.LocalizationManager.GetTranslation("MainMenu/BattleLog/Lose") : I2.Loc.LocalizationManager.GetTranslation("MainMenu/BattleLog/Draw");
        resultText.fontMaterial = matchData.matchWin ? fontGreen : matchData.matchLose ? fontRed : fontYellow;

        // Rows for enemies already in the friend list, or with the id AI, start with the add
        // friend button dimmed and disabled.
        if (manager.playerData.friendsData.friendList.Find(x => x.id == enemyPlayfabId) != null || enemyPlayfabId.Equals("AI"))
        {
            DisableAddFriendButton();
        }

        // For these three match type codes, the experience labels are hidden and a match type
        // label is shown instead: 110 reads Events, while 170 and 90 read Practice.
        if (matchData.matchType == 170 || matchData.matchType == 110 || matchData.matchType == 90)
        {
            ownExpGain.gameObject.SetActive(false);
            ownTotalExp.gameObject.SetActive(false);
            enemyExpGain.gameObject.SetActive(false);
            enemyTotalExp.gameObject.SetActive(false);
            ownMatchType.gameObject.SetActive(true);
            enemyMatchType.gameObject.SetActive(true);
            ownMatchType.text = matchData.matchType == 110 ? I2.Loc.LocalizationManager.GetTranslation("MainMenu/MainButtons/ButtonLabel/Events") : I2.Loc.LocalizationManager.GetTranslation("MainMenu/MainButtons/ButtonLabel/Practice");
            enemyMatchType.text = matchData.matchType == 110 ? I2.Loc.LocalizationManager.GetTranslation("MainMenu/MainButtons/ButtonLabel/Events") : I2.Loc.LocalizationManager.GetTranslation("MainMenu/MainButtons/ButtonLabel/Practice");
        }
        else
        {
            ownExpGain.gameObject.SetActive(true);
            ownTotalExp.gameObject.SetActive(true);
            enemyExpGain.gameObject.SetActive(true);
            enemyTotalExp.gameObject.SetActive(true);
            ownMatchType.gameObject.SetActive(false);
            enemyMatchType.gameObject.SetActive(false);
        }
    }

    private void DisableAddFriendButton()
    {
        // Keeps the image's colour and sets only its alpha to half.
        addFriendImage.color = new Color(addFriendImage.color.r, addFriendImage.color.g, addFriendImage.color.b, 0.5f);
        addFriendButton.interactable = false;
    }

    public void ClickEnemyProfile()
    {
        if(!profileCanClick)
        {
            return;
        }
        profileCanClick = false;

        manager.PlaySound(MenuSounds.holoButton);

        // Force check for bots by Id here too since we don't add them as friends
        if (GameStaticData.IsBotId(enemyPlayfabId))
        {
            manager.OnClickOpenProfileOtherBot(enemyName.text, ProfileOpenOrigin.BattleLog);
            profileCanClick = true;
        }
        else
        {
            manager.ShowOtherPlayerProfile(enemyPlayfabId, ProfileOpenOrigin.BattleLog, () => { profileCanClick = true; });
        }
    }

    public void ClickAddFriend()
    {
        if (!profileCanClick)
        {
            return;
        }

        // Dims the button before the request so that it cannot be pressed twice for one enemy.
        DisableAddFriendButton();

        manager.playerData.AddFriendToList(enemyName.text, enemyPlayfabId);
    }

    public void ClickBattleRecording()
    {
        manager.PlayBattleRecording("" + matchData.recordingIndex);
    }
}
