/*
 * Drives the settings popup, which has a settings tab of toggles and account buttons and a
 * language tab of per-language buttons. Setup has to run first, because it stores the
 * GameMenuManager and fills the languages list that the language methods index into. Each toggle
 * handler flips a flag in GameStaticData, redraws all toggle buttons from those flags through
 * UpdateSettingsButtonsText, and saves player data. The remaining handlers forward to the manager
 * or to player data.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using TMPro;

public class SettingsPopup : PopupMenu
{
    public ToggleDisplay musicButton;
    public ToggleDisplay soundFxButton;
    public ToggleDisplay particleFxButton;
    public ToggleDisplay notificationsButton;
    public ToggleDisplay notificationsCrateButton;
    public ToggleDisplay chatVisibleButton;
    public ClickButtonNavigation exitGameButton;
    public ClickButtonNavigationSwitchable registerButton;
    public GameObject newsletterButton;
    public ClickButtonNavigationSwitchable repeatTutorialButton;
    public I2.Loc.Localize gpgsSignInText;
    public ButtonSpritePicker gpgsSpritePicker;
    public GameObject settingsGroup;
    public GameObject languageGroup;
    public GameObject testButtons;
	public ClickButtonNavigationSwitchable langButton;
    /// <summary>
    /// Parallel to languagesInButtons: button i stands for the language named at index i there.
    /// </summary>
    public List<ClickButtonNavigationSwitchableInt> langButtons;
	/// <summary>
	/// Language names from LocalizationManager, filled in Setup; an index into this list is what
	/// ClickLanguage receives.
	/// </summary>
	List<string> languages;
	public List<string> languagesInButtons;
    public TextMeshPro versionText;
	public GameObject testButtonsGroup;

	GameMenuManager manager;

    /// <summary>
    /// Shows the settings tab and refreshes the toggles and account buttons before the languages
    /// list is read. The GPGS sign-in state picks both the button sprite and whether its label is
    /// the sign-out or sign-in term. The test buttons group is shown only when player data allows
    /// dev tools.
    /// </summary>
    public void Setup(GameMenuManager manager)
    {
        this.manager = manager;
		ClickSettingsTab();
		UpdateSettingsButtonsText();
        UpdateRegisterButtons();
		languages = LocalizationManager.GetAllLanguages();
        CustomDebug.Log("Setup settings. Signed in to GPGS? " + manager.playerData.IsCurrentlySignedInToGPGS());
        gpgsSpritePicker.SetSpriteOn(manager.playerData.IsCurrentlySignedInToGPGS());
        if (manager.playerData.IsCurrentlySignedInToGPGS())
        {
            gpgsSignInText.SetTerm("MenuLogin/Login/SignOutGoogle");
        }
        else
        {
            gpgsSignInText.SetTerm("MenuLogin/Login/SignInGoogle");
        }

        testButtonsGroup.gameObject.SetActive(manager.playerData.showDevTools());
    }

	public void ClickSettingsTab()
	{
		settingsGroup.SetActive(true);
		languageGroup.SetActive(false);
        // Refreshed each time the tab is shown; skipped when no versionText is assigned.
        if (versionText != null)
        {
            string appVersion = "v" + Application.version;
            versionText.text = appVersion; 
        }
	}

	public void ClickCloseSettingsPopup()
	{
		manager.CloseSettingsPopup(false);
	}

	public void ClickMusic()
	{
		// Flip the flag, apply it to the playing music, redraw the toggles, then save.
		GameStaticData.musicOn = !GameStaticData.musicOn;
		manager.UpdateBgMusic();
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
        // The flag is stored inverted (true means particles are off); the manager receives it
        // after saving.
        GameStaticData.disableParticles = !GameStaticData.disableParticles;
        UpdateSettingsButtonsText();
        manager.playerData.SavePlayerData();
        manager.ChangeParticleFXState(GameStaticData.disableParticles);
	}

	public void ClickExitGame()
	{
		manager.ExitGame();
	}

    public void ClickDisableAds()
    {
    }

    public void ClickNotifications()
    {
		GameStaticData.notificationsOn = !GameStaticData.notificationsOn;
		// FCM setup runs only when notifications are turned on; turning them off only saves the
		// flag.
		if (GameStaticData.notificationsOn)
		{
			manager.playerData.SetupFcm();
		}
		UpdateSettingsButtonsText();
		manager.playerData.SavePlayerData();
    }

    public void ClickCrateNotifications()
    {
        GameStaticData.crateNotificationsOn = !GameStaticData.crateNotificationsOn;
        // Called in both directions, so player data acts on the new flag either way.
        manager.playerData.SetupCrateNotifications();
        UpdateSettingsButtonsText();
        manager.playerData.SavePlayerData();
    }

    public void ClickInvisible()
    {
        // The chat manager applies the flipped flag through SetVisibleMode before the buttons are
        // redrawn.
        GameStaticData.chatInvisibleModeOn = !GameStaticData.chatInvisibleModeOn;
        manager.playerData.chatGlobalManager.SetVisibleMode();
        UpdateSettingsButtonsText();
        manager.playerData.SavePlayerData();
    }

	/// <summary>
	/// Swaps tabs, then maps buttons to language indices before marking the current language's
	/// button as pressed. Both steps read languages, so Setup must have run.
	/// </summary>
	public void ClickChangeLanguage()
	{
		languageGroup.SetActive(true);
		settingsGroup.SetActive(false);
		SetLanguageButtonsParam();
		UpdateButtonsPressed();
	}

	/// <summary>
	/// For every language in the LocalizationManager list, the button with the same name gets that
	/// language's index as its messageParam. Example: languages [English, French, German] and
	/// languagesInButtons [German, English] give button 0 the value 2 and button 1 the value 0. A
	/// button whose name has no match keeps its old value.
	/// </summary>
	void SetLanguageButtonsParam()
	{
		for (int i = 0; i < languages.Count; i++)
		{
			for (int a = 0; a < languagesInButtons.Count; a++)
			{
				if (languagesInButtons[a] == languages[i])
				{
					langButtons[a].messageParam = i;
				}
			}
		}
    }

    public void ClickReplayTutorial()
	{
        manager.ReplayTutorial();
	}

    public void ClickSwitchAccount()
    {
        manager.SwitchAccount();
    }

    public void ClickRegistration()
    {
        manager.ShowRegistrationPopup(false);
    }

    public void ClickNewsletter()
    {
        manager.ShowNewsletterPopup();
    }

    public void ClickGPGSSignIn()
    {
        manager.StartGPGSSignIn();
    }

	/// <summary>
	/// targetLangIndex is an index into languages, as assigned by SetLanguageButtonsParam. An index
	/// past the end logs and returns, and a name LocalizationManager can't find leaves the current
	/// language unchanged.
	/// </summary>
	public void ClickLanguage(int targetLangIndex)
	{
		CustomDebug.Log("ClickChangeLanguage, with CurrentLanguage " + LocalizationManager.CurrentLanguage + " and targetLangIndex " + targetLangIndex);
        if (languages == null || targetLangIndex >= languages.Count)
        {
            CustomDebug.LogError("languages doesn't have enough elements");
            return;
        }
		string targetLanguage = languages[targetLangIndex];
        if (LocalizationManager.HasLanguage(targetLanguage))
        {
            LocalizationManager.CurrentLanguage = targetLanguage;
		    UpdateButtonsPressed();
        }
        else
        {
            CustomDebug.LogWarning("Can't find " + targetLanguage);
        }
	}

    public void ClickPrivacy()
    {
        CustomDebug.Log("Redirecting to privacy policy");
        Application.OpenURL(GameStaticData.privacyPolicyUrl);
    }

    public void ClickMoreGames()
    {
        CustomDebug.Log("Redirecting to CYDAREL page on App Store");
        Application.OpenURL(GameStaticData.iosGwUrl);
    }

	void UpdateSettingsButtonsText()
	{
		// Particles pass the negated disableParticles. Chat passes chatInvisibleModeOn unchanged,
		// so its button shows on when invisible mode is on.
		UpdateToggleButton(musicButton, GameStaticData.musicOn);
		UpdateToggleButton(soundFxButton, GameStaticData.soundFxOn);
		UpdateToggleButton(particleFxButton, !GameStaticData.disableParticles);
		UpdateToggleButton(notificationsButton, GameStaticData.notificationsOn);
        UpdateToggleButton(notificationsCrateButton, GameStaticData.crateNotificationsOn);
        UpdateToggleButton(chatVisibleButton, GameStaticData.chatInvisibleModeOn);
	}


	/// <summary>
	/// toggleOn selects both the localization term and the on or off sprite from the manager's menu
	/// sprites.
	/// </summary>
	void UpdateToggleButton(ToggleDisplay button, bool toggleOn)
	{
		string text = toggleOn ? "MainMenu/Settings/ButtonLabel/Music_On" : "MainMenu/Settings/ButtonLabel/Music_Off";
		Sprite sprite = toggleOn ? manager.menuSprites.onSprite : manager.menuSprites.offSprite;
		button.Setup(toggleOn, text, sprite);
	}

    void UpdateRegisterButtons()
    {
        // Once the player has an online account, the register text is hidden and the newsletter
        // button is shown.
        registerButton.buttonText.gameObject.SetActive(!manager.playerData.hasOnlineAccount);
        newsletterButton.SetActive(manager.playerData.hasOnlineAccount);
        // An Elo rating of 0 overrides the lines above: registration and tutorial replay are made
        // inactive and the newsletter is hidden. Nothing here sets them active again.
        if (manager.playerData.currentEloRating == 0)
        {
            registerButton.inactiveState = true;
            repeatTutorialButton.inactiveState = true;
            newsletterButton.SetActive(false);
        }
    }

    /// <summary>
    /// Walks the buttons by index and reads languagesInButtons at the same index. Only active
    /// buttons get a pressed state, true just for the current language. Any button whose language
    /// isn't in languages is made inactive and its text hidden, whether it is active or not.
    /// </summary>
    void UpdateButtonsPressed()
    {
        for (int i = 0; i < langButtons.Count; i++)
        {
            if (langButtons[i].gameObject.activeSelf)
            {
				langButtons[i].pressedState = (languagesInButtons[i] == LocalizationManager.CurrentLanguage);
            }
            if (!languages.Contains(languagesInButtons[i]))
            {
                langButtons[i].inactiveState = true;
                if (langButtons[i].buttonText != null)
                {
                    langButtons[i].buttonText.gameObject.SetActive(false);
                }
            }
            
        }
    }

    public void ClickDeleteAccount()
    {
        manager.UnlinkAccount();
    }

    public void ClickUnlinkGPGS()
    {
        manager.playerData.UnlinkGPGS();
    }

    public void ClickUnlockCards()
    {
        // The string argument selects what to unlock: cards here, heroes in the next handler.
        manager.unlockAllCards("cards");
    }

    public void ClickUnlockHeroes()
    {
        manager.unlockAllCards("heroes");
    }

    public void ClickCustomDebuggingConsole()
    {
        CustomDebug.Log("ClickCustomDebuggingConsole. Dev tools " + manager.playerData.showDevTools());
        // The Reporter is looked up by object name on each click and is opened only when dev tools
        // are allowed and the object exists.
        GameObject reporterObject = GameObject.Find("Reporter");
        if (manager.playerData.showDevTools() && reporterObject != null)
        {
            Reporter reporter = reporterObject.GetComponent<Reporter>();
            reporter.openedExternally = true;
        }
    }

    public void ClickAssetBundles()
    {
        manager.OpenTestAssetBundlesPopup();
    }

    public void ClickHideUI()
    {
        // Only flips the flag; it is not saved and no button is redrawn.
        GameStaticData.showHUDUI = !GameStaticData.showHUDUI;
    }

    public void ClickAddCoins()
    {
    }
}
