/*
 * Drives a login popup with two modes: signing in with email and password, and requesting a
 * password-reset mail for the entered address. Setup must run first, because it stores the menu
 * manager that every click handler forwards to, and it restores the login mode.
 */
using I2.Loc;
using PlayFab;
using TMPro;
using UnityEngine;

public class LoginAccountPopup : PopupMenu
{
    public TMP_InputField email;

    public TMP_InputField password;

    public TextMeshPro forgotPasswordText;

    public GameObject loginObject;

    public GameObject resetPasswordObject;

    public GameMenuManager manager;

    public LoginAccountPopup()
    {
    }

    public void ClickCloseLoginPopup()
    {
        this.manager.ClickCloseLoginPopup();
    }

    public void ClickForgotPassword()
    {
        // Reset mode hides the password field because the mail request reads only the email text.
        this.loginObject.SetActive(false);
        this.resetPasswordObject.SetActive(true);
        this.password.gameObject.SetActive(false);
    }

    public void ClickLogin()
    {
        this.manager.ClickLogin(this.email.text, this.password.text);
    }

    public void ClickLoginGoogle()
    {
        this.manager.ClickLoginGoogle();
    }

    public void ClickSendMail()
    {
        // The popup closes before the request is sent, so the outcome is reported through the
        // manager's message display.
        this.manager.ClickCloseLoginPopup();
        this.manager.playerData.ResetPassword(this.email.text, (bool success, PlayFabError error) => {
            if (!success)
            {
                this.manager.DisplayMessage(GameStaticData.GetLocalizedPlayfabError(error.Error), null);
            }
            else
            {
                this.manager.DisplayMessage(LocalizationManager.GetTranslation("MenuLogin/Login/EmailSent", true, 0, true, false, null, null), null);
            }
        });
    }

    public void Setup(GameMenuManager mgr)
    {
        this.manager = mgr;
        this.loginObject.SetActive(true);
        this.resetPasswordObject.SetActive(false);
        this.password.gameObject.SetActive(true);
    }
}
