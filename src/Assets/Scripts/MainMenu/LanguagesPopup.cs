/*
 * Fills language buttons from the languages the I2 LocalizationManager reports and hides the
 * buttons beyond that count. A button click switches the current language by index, marks the
 * matching button as pressed, and runs an optional callback. The owning menu manager must be
 * passed in through Setup before ClickClosePopup is used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using I2.Loc;

public class LanguagesPopup : MonoBehaviour
{
    public List<ClickButtonNavigationSwitchableInt> langButtons;
    List<string> languages;
    System.Action onLanguageChanged;
    GameMenuManager manager;

    void Start()
    {
        languages = LocalizationManager.GetAllLanguages();
        string langs = "Found "+ languages.Count + " languages: ";
        for (int i = 0; i < languages.Count; i++)
        {
            langs += languages[i] + ",";
        }
        CustomDebug.Log(langs);

        for (int i = 0; i < langButtons.Count; i++)
        {
            if(i < languages.Count)
            {
                // The code is the text before the first space, or the whole name if there is no
                // space. It completes the translation key for the language's display name.
                string[] langAndCode = languages[i].Split(' ');
                string langCode = langAndCode[0];
                CustomDebug.Log("Trying to get localized name for languages " + languages[i]+", langCode = "+langCode);
                langButtons[i].buttonText.text = LocalizationManager.GetTranslation("MainMenu/Settings/LanguageName/" + langCode);

                langButtons[i].gameObject.SetActive(true);
            }
            else
                langButtons[i].gameObject.SetActive(false);
        }

        UpdateButtonsPressed();
    }

    public void Setup(GameMenuManager mgr)
    {
        manager = mgr;
    }

    public void ClickClosePopup()
    {
        manager.CloseLanguagePopup();
        Destroy(this.gameObject);
    }

    public void SetupAction(Action onLanguageChanged)
    {
        this.onLanguageChanged = onLanguageChanged;
    }

    public void ClickChangeLanguage(int targetLangIndex)
    {
        CustomDebug.Log("ClickChangeLanguage, with CurrentLanguage " + LocalizationManager.CurrentLanguage+" and targetLangIndex "+ targetLangIndex);

        // The index comes from the button. This guard also covers a click that arrives before
        // Start has filled the list.
        if(languages == null || targetLangIndex >= languages.Count)
        {
            CustomDebug.LogError("languages doesn't have enough elements");
            return;
        }

        string selectedLang = languages[targetLangIndex];
        // The language is switched only if the manager confirms it exists; otherwise only a
        // warning is logged.
        if (LocalizationManager.HasLanguage(selectedLang))
        {
            LocalizationManager.CurrentLanguage = selectedLang;
            UpdateButtonsPressed();
            if (onLanguageChanged != null)
                onLanguageChanged();
        }
        else
        {
            CustomDebug.LogWarning("Can't find "+selectedLang);
        }
    }

    void UpdateButtonsPressed()
    {
        for (int i = 0; i < langButtons.Count; i++)
        {
            // Only visible buttons with a matching language get a state, and only the one equal to
            // CurrentLanguage is pressed.
            if(langButtons[i].gameObject.activeSelf && i < languages.Count)
                langButtons[i].pressedState = LocalizationManager.CurrentLanguage == languages[i];
        }
    }

}
