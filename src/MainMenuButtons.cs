/*
 * Controls the row of main-menu navigation buttons. It sets which buttons are shown or greyed for
 * the player's progress stage, marks the current button, toggles the badges on them, and slides
 * the row off screen and back. Setup records the row's resting position, and both tweens move
 * relative to it, so Setup must run before either tween. Hide and show share one tween slot, and
 * each kills the running tween first, so the latest call wins.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

public class MainMenuButtons : MonoBehaviour
{
    public ClickButtonNavigationSwitchable settingsButton;

    public ClickButtonNavigationSwitchable messagesButton;

    public ClickButtonNavigationSwitchable battleButton;

    public ClickButtonNavigationSwitchable collectionButton;

    public ClickButtonNavigationSwitchable guildButton;

    public ClickButtonNavigationSwitchable shopButton;

    public ClickButtonNavigationSwitchable eventsButton;

    public ClickButtonNavigationSwitchable loginButton;

    public float hidingOffsetY;

    private Vector2 startPos;

    private Tweener moveAnim;

    public MainMenuButtons()
    {
    }

    /// <summary>
    /// Greys a button that the current stage has not unlocked: black text, no pressed sprite and
    /// the inactive click sound. No method in this class restores these values.
    /// </summary>
    private void DisableMenuButton(ClickButtonNavigationSwitchable button)
    {
        button.buttonText.color = Color.black;
        button.pressedSprite = null;
        button.buttonSound = ButtonSounds.inactiveSound;
    }

    /// <summary>
    /// Settings and login are left out here; login is handled separately in Setup.
    /// </summary>
    private void SetActiveAllButtons(bool activeY)
    {
        this.messagesButton.gameObject.SetActive(activeY);
        this.battleButton.gameObject.SetActive(activeY);
        this.collectionButton.gameObject.SetActive(activeY);
        this.guildButton.gameObject.SetActive(activeY);
        this.shopButton.gameObject.SetActive(activeY);
        this.eventsButton.gameObject.SetActive(activeY);
    }

    public void HideButtons()
    {
        if (this.moveAnim != null)
        {
            this.moveAnim.Kill(false);
        }
        // Moves the row from the recorded start point by hidingOffsetY over 0.2 seconds. The sign
        // of the offset sets the direction.
        this.moveAnim = base.transform.DOMove(new Vector2(this.startPos.x, this.startPos.y + this.hidingOffsetY), 0.2f, false).SetEase(Ease.InOutCubic);
    }

    public void SetDisable(MainMenuButtons.MainMenuButton button)
    {
        // Exactly one of these five buttons gets inactiveState set to true. Settings, messages and
        // login are not touched.
        this.battleButton.inactiveState = button == MainMenuButtons.MainMenuButton.battle;
        this.collectionButton.inactiveState = button == MainMenuButtons.MainMenuButton.collection;
        this.guildButton.inactiveState = button == MainMenuButtons.MainMenuButton.guild;
        this.shopButton.inactiveState = button == MainMenuButtons.MainMenuButton.shop;
        this.eventsButton.inactiveState = button == MainMenuButtons.MainMenuButton.events;
    }

    public void SetPracticeNotification(bool active = true)
    {
        if (this.battleButton.extraImages.Length > 0)
        {
            this.battleButton.extraImages[0].gameObject.SetActive(active);
        }
    }

    public void Setup(MainMenuButtons.MainMenuButtonsStatus mainMenuButtonsStatus)
    {
        this.startPos = base.transform.position;
        this.loginButton.gameObject.SetActive(false);
        switch (mainMenuButtonsStatus)
        {
            // Tutorial hides the six navigation buttons and shows only login. Every other stage
            // keeps login off because of the line above.
            case MainMenuButtons.MainMenuButtonsStatus.tutorial:
            {
                this.SetActiveAllButtons(false);
                this.loginButton.gameObject.SetActive(true);
                break;
            }
            case MainMenuButtons.MainMenuButtonsStatus.starterDeck:
            {
                this.SetActiveAllButtons(true);
                // The starter-deck stage shows the buttons and then starts sliding them away at
                // once from the position just recorded.
                this.HideButtons();
                break;
            }
            case MainMenuButtons.MainMenuButtonsStatus.firstCampaignHalf:
            {
                this.SetActiveAllButtons(true);
                this.DisableMenuButton(this.shopButton);
                this.DisableMenuButton(this.eventsButton);
                break;
            }
            case MainMenuButtons.MainMenuButtonsStatus.offline:
            {
                // Offline greys the guild button as well as the shop and events buttons already
                // greyed in the first campaign half.
                this.SetActiveAllButtons(true);
                this.DisableMenuButton(this.shopButton);
                this.DisableMenuButton(this.eventsButton);
                this.DisableMenuButton(this.guildButton);
                break;
            }
            default:
            {
                this.SetActiveAllButtons(true);
                break;
            }
        }
        // Every stage ends with battle as the button that has inactiveState set.
        this.SetDisable(MainMenuButtons.MainMenuButton.battle);
    }

    public void ShowButtons()
    {
        if (this.moveAnim != null)
        {
            this.moveAnim.Kill(false);
        }
        this.moveAnim = base.transform.DOMove((Vector3)this.startPos, 0.15f, false).SetEase(Ease.OutQuint);
    }

    public void ShowGuildNotification(bool value)
    {
        // Unlike the practice badge, this badge and the special-offer badge assume extraImages has
        // at least one entry.
        this.guildButton.extraImages[0].gameObject.SetActive(value);
    }

    public void ShowMessagesNotification(int unreadMessges)
    {
        // If any reference is missing, a warning is logged and the badge is left unchanged.
        if (this.messagesButton == null || this.messagesButton.extraImages == null || this.messagesButton.extraImages.Length <= 0 || this.messagesButton.buttonText == null)
        {
            CustomDebug.LogWarning("Can't enable new messages notification");
            return;
        }
        this.messagesButton.extraImages[0].gameObject.SetActive(unreadMessges > 0);
        // The count is written even when it is zero. For example, 0 hides the badge and 3 shows it
        // with the text 3.
        this.messagesButton.buttonText.text = unreadMessges.ToString();
    }

    public void ShowSpecialOfferNotification(bool value)
    {
        this.shopButton.extraImages[0].gameObject.SetActive(value);
    }

    public enum MainMenuButton
    {
        battle,
        events = 10,
        guild = 20,
        collection = 40,
        shop = 50
    }

    public enum MainMenuButtonsStatus
    {
        normal,
        tutorial = 10,
        starterDeck = 15,
        firstCampaignHalf = 20,
        offline = 30
    }
}
