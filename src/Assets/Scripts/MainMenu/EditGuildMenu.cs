/*
 * Edits and invites for the player's guild. Setup must run first: it stores the GuildSubMenu and
 * copies the current clanData into the inputs and into the pending fields currentBadge,
 * currentRegion and isOpen, which every later click reads through that manager. The open and close
 * clicks change only the pending isOpen flag. SaveData compares the pending values with clanData
 * and sends just the changed ones through OnGuildDataChange. The invite path swaps the visible
 * object sets, then looks up the typed display name before sending the invite.
 */
using PlayFab;
using UnityEngine;
using TMPro;
using I2.Loc;

public class EditGuildMenu: MonoBehaviour
{
	public TMP_InputField guildNameInput;
	public TextMeshPro guildNameInputText;
	public TMP_InputField descriptionInput;
    public TMP_InputField invitenameInput;
	
	public GameObject openButton;
	public GameObject closeButton;
    
    public ClickButtonNavigationSwitchable inviteButton;
	public ClickButtonNavigationSwitchable saveButton;
    public ClickButtonNavigationSwitchable inviteFinalButton;
    public ClickButtonNavigationSwitchable leaveButton;
    
    public SpriteRenderer badgeIcon; 
    public SpriteRenderer regionIcon;
    
	public ClickButtonNavigationSwitchable badgeButton;
	public ClickButtonNavigationSwitchable regionButton;
    
    public TextMeshPro inviteDescription;

    public GameObject[] editObjects;
    public GameObject[] inviteObjects;

    /// <summary>
    /// Set only in Setup; every property below goes through it, so no handler works before Setup
    /// has run.
    /// </summary>
    GuildSubMenu manager;

    SharedGroupData guildGroupData
    {
        get { return manager.manager.playerData.guildGroupData; }
    }
    
    PlayerDataManager playerData
    {
        get { return manager.manager.playerData; }
    }
    
    GameMenuManager gameMenuManager
    {
        get { return manager.manager.manager; }
    }

    GuildMenuManager guildMenuManager
    {
        get { return manager.manager; }
    }

    /// <summary>
    /// Pending selections, compared with clanData.badgeId and clanData.region in SaveData to decide
    /// whether to send them.
    /// </summary>
    public int currentBadge;
    public int currentRegion;
    
    /// <summary>
    /// Pending access flag: true stands for clanData.accesibility 0, false for any other value.
    /// </summary>
    private bool isOpen;

    public void Setup(GuildSubMenu mgr)
    {
        manager = mgr;
        // The name input is seeded from clanData.announcement, and SaveData compares it with that
        // same field.
        guildNameInput.text = guildGroupData.clanData.announcement;
        guildNameInputText.text = guildGroupData.clanData.name;
        descriptionInput.text = guildGroupData.clanData.description;
        badgeIcon.sprite = manager.guildSprites.GetGuildBadge(guildGroupData.clanData.badgeId);
        currentBadge = guildGroupData.clanData.badgeId;
        regionIcon.sprite = manager.guildSprites.GetGuildRegion(guildGroupData.clanData.region);
        currentRegion = guildGroupData.clanData.region;
        isOpen = guildGroupData.clanData.accesibility == 0;
        for(int i = 0; i < editObjects.Length; i++)
        {
            editObjects[i].SetActive(true);
        }
        for(int i = 0; i < inviteObjects.Length; i++)
        {
            inviteObjects[i].SetActive(false);
        }
        // Only one of the two buttons is visible at a time, chosen by isOpen.
        closeButton.gameObject.SetActive(!isOpen);
        openButton.gameObject.SetActive(isOpen);

        closeButton.gameObject.GetComponent<TextMeshPro>().text = LocalizationManager.GetTermTranslation("MainMenu/Guild/Close");

        // For a legionary member the panel is read-only. The inputs and buttons are disabled, and
        // closeButton is always shown as a status label: it reads "Close" unless the guild is
        // open, when it is relabelled "Open".
        if (playerData.IsMyMemberLegionary) 
        {
            guildNameInput.enabled = false;
            descriptionInput.enabled = false;
            badgeButton.inactiveState = true;
            regionButton.inactiveState = true;
            saveButton.inactiveState = true;
            closeButton.gameObject.SetActive(true);
            openButton.gameObject.SetActive(false);
            if (isOpen) {
                closeButton.gameObject.GetComponent<TextMeshPro>().text = LocalizationManager.GetTermTranslation("MainMenu/Guild/Open");
            }
        }
    }

    public void ClickSave()
    {
        SaveData(false);
    }

    public void ClickLeaveGuild()
    {
        manager.LeaveGuildFromUserAction();
    }

    public void ClickInviteGuild()
    {
        for(int i = 0; i < editObjects.Length; i++)
        {
            editObjects[i].SetActive(false);
        }
        for(int i = 0; i < inviteObjects.Length; i++)
        {
            inviteObjects[i].SetActive(true);
        }
        inviteDescription.GetComponent<Localize>().SetTerm("MainMenu/Guild/InviteDesc");
    }

    public void ClickInviteUsername()
    {
        // Inviting yourself is rejected locally, before any request is made.
        if(invitenameInput.text == manager.manager.playerData.playerName)
        {
            inviteDescription.GetComponent<Localize>().SetTerm("MainMenu/Guild/InviteDescError2");
            return;
        }

        // The button stays disabled while the lookup and invite run; each callback path below
        // re-enables it, and only a successful invite also closes the edit panel.
        inviteFinalButton.inactiveState = true;

        manager.manager.playerData.OnCheckDisplayNameInvite(invitenameInput.text, delegate (PlayFabErrorCode result, string pId) {
			if (result == PlayFabErrorCode.Success) {
				playerData.OnInviteUserToGuild(pId, invitenameInput.text, () => {
					// Unity's overloaded null check: the callback may arrive after this menu has
					// been destroyed.
					if (this == null) {
						return;
					}
					inviteDescription.GetComponent<Localize>().SetTerm("MainMenu/Friends/RequestSuccesful");
					inviteFinalButton.inactiveState = false;
					manager.CloseGuildEdit();
				}, () => {
					if (this == null) {
						return;
					}
					inviteFinalButton.inactiveState = false;
				});
			} else {
				inviteDescription.GetComponent<Localize>().SetTerm("MainMenu/Guild/InviteDescError1");
				inviteFinalButton.inactiveState = false;
			}
		});
    }

    public void ClickOpenGuild()
    {
        // Legionary members cannot change the access setting.
        if (playerData.IsMyMemberLegionary)
        {
            return;
        }

        isOpen = true;
        openButton.gameObject.SetActive(isOpen);
        closeButton.gameObject.SetActive(!isOpen);
    }

    public void ClickGuildClose()
    {
        if (playerData.IsMyMemberLegionary)
        {
            return;
        }

        isOpen = false;
        openButton.gameObject.SetActive(isOpen);
        closeButton.gameObject.SetActive(!isOpen);
    }

    public void ClickCloseEdit()
    {
        SaveData(true);
    }

    void SaveData(bool closeEdit)
    {
        // Empty string and -1 mean "unchanged" to OnGuildDataChange, so only edited fields are
        // sent.
        string newName = string.Empty;
        string newDescription = string.Empty;
        int newBadge = -1;
        int newRegion = -1;
        int newAccesibility = -1;

        // A blank name field counts as no name change.
        if (guildNameInput.text != guildGroupData.clanData.announcement && guildNameInput.text != string.Empty)
        {
            newName = guildNameInput.text;
        }
        if (descriptionInput.text != guildGroupData.clanData.description)
        {
            newDescription = descriptionInput.text;
        }
        if(currentBadge != guildGroupData.clanData.badgeId)
        {
            newBadge = currentBadge;
        }
        if(currentRegion != guildGroupData.clanData.region)
        {
            newRegion = currentRegion;
        }
        // Sends a value only when it differs from the stored one. For example, isOpen true with
        // stored accesibility 1 sends 0, and isOpen false with stored 0 sends 1. Any other
        // combination leaves the value at -1.
        if((isOpen && guildGroupData.clanData.accesibility != 0) ||
           (!isOpen && guildGroupData.clanData.accesibility == 0))
        {
            newAccesibility = isOpen ? 0 : 1;
        }

        // When nothing changed, no request is made; ClickCloseEdit still closes the panel.
        if(newName == string.Empty && newDescription == string.Empty && newBadge < 0 && newRegion < 0 && newAccesibility < 0)
        {
            if (closeEdit) manager.CloseGuildEdit();
            return;
        }
        // Only the description is validated, and only once something has changed; the rejection
        // message's callback clears the shade.
        if(!manager.IsValidGuildDesc(descriptionInput.text)){
            gameMenuManager.DisplayMessage(LocalizationManager.GetTermTranslation("MainMenu/Guild/InvalidChars"), () => {
                guildMenuManager.shade.SwitchShade(false);
            });
            return;
        }
        

        // The shade covers the menu during the request, and both callbacks remove it; the panel
        // closes only on success when closeEdit is set.
        guildMenuManager.shade.SwitchShade(true);
        playerData.OnGuildDataChange(newName, newDescription, newBadge, newRegion, newAccesibility, () => {
            if (this == null) {
                return;
            }
            if (closeEdit) manager.CloseGuildEdit();
            guildMenuManager.shade.SwitchShade(false);
        },
        () => {
            guildMenuManager.shade.SwitchShade(false);
        });
    }

	
}
