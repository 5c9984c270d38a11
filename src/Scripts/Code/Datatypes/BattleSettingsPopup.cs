/*
 * Runs the in-battle settings popup. Music, sound effects and particles flip global flags in
 * GameStaticData, refresh the normal and tutorial button sets together, and save player data. Chat
 * mute lives on the BattleManager and is not saved. Setup must be called first, because every
 * handler goes through the stored manager.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleSettingsPopup : PopupMenu
{
    public ClickButtonNavigation musicButton;
    public ClickButtonNavigation musicButtonTutorial;
    public ClickButtonNavigation soundFxButton;
    public ClickButtonNavigation soundFXButtonTutorial;
    public ClickButtonNavigation particleFxButton;
    public ClickButtonNavigation particleFXButtonTutorial;
    public ClickButtonNavigation muteChatButton;
    public ClickButtonNavigation loginTutorialButton;

    public GameObject settingsNormalButtons;
    public GameObject settingsTutorialButtons;

    private BattleManager manager;

    public void Setup(BattleManager manager)
    {
        this.manager = manager;

        // Only one of the two button groups is active, chosen by whether this is a tutorial match.
        bool isTutorial = manager.matchType == MatchType.Tutorial;
        settingsTutorialButtons.SetActive(isTutorial);
        // The login tutorial button shows as pressed once the player has an Elo rating above zero.
        loginTutorialButton.pressedState = manager.playerData.currentEloRating > 0;

        settingsNormalButtons.SetActive(!isTutorial);

        UpdateSettingsButtonsText();
    }

    public void ClickSettings()
    {
        manager.ClickSettings();
    }

    public void ClickExitBattle()
    {
        manager.ClickExitBattle();
    }

    public void ClickMusic()
    {
        GameStaticData.musicOn = !GameStaticData.musicOn;
        CustomDebug.Log("ClickMusic, now set to " + GameStaticData.musicOn);
        if (GameStaticData.musicOn)
        {
            // Turning music back on restarts the background source at the manager's target volume,
            // not at a fixed level.
            manager.bgAudioSource.Play(manager.targetMusicVolume);
            CustomDebug.Log("Start music at volume " + manager.targetMusicVolume);

        }
        else
        {
            manager.bgAudioSource.Stop();
        }

        UpdateSettingsButtonsText();
        manager.playerData.SavePlayerData();
    }

    public void ClickSoundFx()
    {
        GameStaticData.soundFxOn = !GameStaticData.soundFxOn;

        UpdateSettingsButtonsText();
        manager.playerData.SavePlayerData();
    }

    public void ClickParticleFx()
    {
        GameStaticData.disableParticles = !GameStaticData.disableParticles;
        
        UpdateSettingsButtonsText();
        manager.playerData.SavePlayerData();
    }

    public void ClickMuteChat()
    {
        // Chat mute is kept only on the battle manager, so unlike the other toggles it is not
        // written by SavePlayerData.
        manager.chatMuted = !manager.chatMuted;
        UpdateSettingsButtonsText();
    }

    public void OnClickShowGeneralInfo()
    {
        if (manager.playerData.helpshiftManager != null)
        {
            manager.playerData.helpshiftManager.ShowFAQ();
        }
        else
        {
            CustomDebug.LogError("playerData.helpshiftManager is missing");
        }
    }

    public void ClickSkipTutorial()
    {
        if (!manager.IsTutorialMatch())
        {
            CustomDebug.LogWarning("Not a tutorial match. Can't skip");
            return;
        }

        // Starts closing the popup before DeadHero ends the tutorial as a win through the win
        // button result.
        StartCoroutine(manager.CloseSettingsPopup());
        manager.DeadHero(false, BattleResult.WinButton);
    }

    private void UpdateSettingsButtonsText()
    {
        UpdateToggleButton(musicButton, GameStaticData.musicOn);
        UpdateToggleButton(musicButtonTutorial, GameStaticData.musicOn);

        UpdateToggleButton(soundFxButton, GameStaticData.soundFxOn);
        UpdateToggleButton(soundFXButtonTutorial, GameStaticData.soundFxOn);

        // Particle buttons show "on" when particles are not disabled, so the stored flag is
        // inverted here.
        UpdateToggleButton(particleFxButton, !GameStaticData.disableParticles);
        UpdateToggleButton(particleFXButtonTutorial, !GameStaticData.disableParticles);

        // The mute chat button shows "on" while chat is muted.
        UpdateToggleButton(muteChatButton, manager.chatMuted);
    }

    private void UpdateToggleButton(ClickButtonNavigation button, bool toggleOn)
    {
        // Every toggle uses the Music_On or Music_Off term and moves the label to x = -4 when on
        // or x = -3.2 when off; the sprite still changes if there is no Localize component.
        Localize localizeText = button.buttonText.GetComponent<Localize>();
        if (localizeText != null)
        {
            localizeText.SetTerm(toggleOn ? "MainMenu/Settings/ButtonLabel/Music_On" : "MainMenu/Settings/ButtonLabel/Music_Off");
            localizeText.transform.localPosition = toggleOn ?
                new Vector3(-4, localizeText.transform.localPosition.y, localizeText.transform.localPosition.z) :
                new Vector3(-3.2f, localizeText.transform.localPosition.y, localizeText.transform.localPosition.z);
        }

        button.buttonSprite.sprite = toggleOn ? manager.cardSprites.onSprite : manager.cardSprites.offSprite;
    }

    public void ClickWinBattle()
    {

    }

    public void ClickDrawBattle()
    {

    }

    public void ClickDebuggingConsole()
    {
        CustomDebug.Log("ClickDebuggingConsole. Dev tools " + manager.playerData.showDevTools());

        // Looks up a scene object named "Reporter" and opens its console only when dev tools are
        // shown and the object exists.
        GameObject logConsoleReporter = GameObject.Find("Reporter");
        if (manager.playerData.showDevTools() && logConsoleReporter != null)
        {
            Reporter reporter = logConsoleReporter.GetComponent<Reporter>();
            reporter.openedExternally = true;
        }
    }

}
