/*
 * Registration popup that passes the typed email and password unchecked to the game menu manager,
 * which also handles closing.
 */
using TMPro;

public class RegisterAccountPopup : PopupMenu {

	public TMP_InputField email;
	public TMP_InputField password;

	public GameMenuManager manager;


	public void Setup(GameMenuManager mgr)
	{
		manager = mgr;
	}

	public void ClickCloseRegisterPopup(){
		manager.ClickCloseRegisterPopup();
	}

	public void ClickRegister(){
		manager.ClickRegister(email.text, password.text);
	}
}
