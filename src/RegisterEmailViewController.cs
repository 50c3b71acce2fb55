/*
 * Collects an email and an alias, checks their lengths locally, then posts them to the
 * auth/registerWithEmail endpoint. While a request is pending, the fields and the button are
 * hidden behind a spinner. A 200 reply shows a success alert whose callback is Close, which
 * returns to the login view; any other reply restores the form and shows an error.
 */
using UnityEngine;
using UnityEngine.UI;

public class RegisterEmailViewController : MonoBehaviour, IFocusable {

	public GameObject registerEmailPanel;
	public InputField emailField;
	public InputField aliasField;
	public Button registerButton;
	public GameObject spinner;
	public Text errorLabel;
	public LoginEmailViewController loginEmailViewController;

	/// <summary>
	/// True while a request is pending; Close clears it, so a reply that arrives after Close is
	/// dropped by RegisterCallback.
	/// </summary>
	private bool waitingForCallback;

	public void Open() {
		FocusController.Instance.Push(this);
		registerEmailPanel.SetActive(true);
		errorLabel.text = string.Empty;
	}

	public void Close() {
		if(waitingForCallback) {
			StopWaitingForCallback();
		}
		FocusController.Instance.Remove(this);
		registerEmailPanel.SetActive(false);
		loginEmailViewController.Show();
	}

	public void Register() {
		// Blocks a second submission while a request is pending.
		if(waitingForCallback) {
			return;
		}

		errorLabel.text = string.Empty;

		// The checks run in order and only the first failure is shown: an empty email, an email
		// over 255 characters, an empty alias, then an alias over 30 characters.
		if(emailField.text.Length == 0) {
			errorLabel.text = Localization.Instance.Localize("TypeEmail");
			return;
		} else if(emailField.text.Length > 255) {
			errorLabel.text = Localization.Instance.Localize("EmailLong");
			return;
		} else if(aliasField.text.Length == 0) {		
			errorLabel.text = Localization.Instance.Localize("TypeAlias");
			return;
		} else if(aliasField.text.Length > 30) {
			errorLabel.text = Localization.Instance.Localize("AliasLong");
			return;
		}

		StartWaitingForCallback();

		WWWForm form = new WWWForm ();
		form.AddField ("email", emailField.text);
		form.AddField ("alias", aliasField.text);
		Debug.Log("Registering with email=" + emailField.text + " alias=" + aliasField.text);
		HTTP.Request request = new HTTP.Request(Online.GetURL("auth/registerWithEmail"), form);
		request.Send( (HTTP.Request r) => {
			RegisterCallback (r);
		});
	}

	private void RegisterCallback(HTTP.Request request) {
		// The flag is cleared once the view has been closed, so a late reply changes nothing.
		if(!waitingForCallback) {
			return;
		}

		HTTP.Response response = request.response; 
		// On success the flag stays set and the form stays hidden until the alert's Close resets
		// it.
		if (response.status == 200) {
			AlertViewController.Instance.Show(Localization.Instance.Localize("RegisterEmailSuccessTitle"), 
				string.Format(Localization.Instance.Localize("RegisterEmailSuccess"), emailField.text), 
				Close);
		} else {
			StopWaitingForCallback();
			// Any failure text other than EmailInUse, including unknown ones, gets the same
			// generic error message.
			if(response.Text.Equals("EmailInUse")) {
				errorLabel.text = Localization.Instance.Localize("RegisterEmailEmailInUse");
			} else if(response.Text.Equals("ErrorSavingUser")) {
				errorLabel.text = Localization.Instance.Localize("RegisterEmailError");
			} else if(response.Text.Equals("ErrorSendingEmail")) {
				errorLabel.text = Localization.Instance.Localize("RegisterEmailError");
			} else {
				errorLabel.text = Localization.Instance.Localize("RegisterEmailError");
			}
		}
	}

	private void StartWaitingForCallback() {
		waitingForCallback = true;
		spinner.SetActive(true);
		emailField.gameObject.SetActive(false);
		aliasField.gameObject.SetActive(false);
		registerButton.gameObject.SetActive(false);
	}

	private void StopWaitingForCallback() {
		waitingForCallback = false;
		spinner.SetActive(false);
		emailField.gameObject.SetActive(true);
		aliasField.gameObject.SetActive(true);
		registerButton.gameObject.SetActive(true);
	}
}
