/*
 * An email and password login panel. Open tries to log in with credentials saved in PlayerPrefs,
 * and Login uses the field text. Both go through SendLoginRequest, which hides the form behind a
 * spinner. On HTTP 200, the callback saves the credentials, fills Online.Instance userId and
 * alias, and opens the connect-online panel. Any other status restores the form and shows an
 * alert.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LoginEmailViewController : MonoBehaviour, IFocusable {

	public GameObject loginEmailPanel;
	public InputField	emailField;
	public InputField 	passwordField;
	public Button 		forgotPasswordButton;
	public Button 		loginButton;
	public Button 		registerButton;
	public GameObject 	spinner;

	public LoginMethodViewController 	loginMethodViewController;
	public RegisterEmailViewController 	registerEmailViewController;
	public ConnectOnlineViewController 	connectOnlineViewController;
	public ForgotPasswordController		forgotPasswordViewController;

	/// <summary>
	/// True from sending a request until it fails or the panel closes. Close clearing it makes
	/// LoginCallback drop any late response.
	/// </summary>
	private bool waitingForCallback = false;
	private string requestEmail;
	private string requestPassword;

	public void Open() {
		FocusController.Instance.Push(this);
		loginEmailPanel.SetActive(true);
		AutoLogin();
	}
	
	public void Close() {
		if (waitingForCallback) {
			StopWaitingForCallback();
		}
		FocusController.Instance.Remove(this);
		loginEmailPanel.SetActive(false);
		loginMethodViewController.Show();
	}

	public void Show() {
		loginEmailPanel.SetActive(true);
	}

	private void Hide() {
		loginEmailPanel.SetActive(false);
	}

	/// <summary>
	/// Both keys must exist; this runs on every Open.
	/// </summary>
	private void AutoLogin() {
		if (PlayerPrefs.HasKey(Setting.EMAIL.ToString())
		    && PlayerPrefs.HasKey(Setting.PASSWORD.ToString())) {
			SendLoginRequest(PlayerPrefs.GetString(Setting.EMAIL.ToString()),
			                 PlayerPrefs.GetString(Setting.PASSWORD.ToString()));    
		} 
	}

	public void Login() {
		if (waitingForCallback) {
			return;
		}
		// Empty fields are ignored without any message.
		if (emailField.text.Length == 0 || passwordField.text.Length == 0) {
			return;
		}
		SendLoginRequest(emailField.text, passwordField.text);
	}

	private void SendLoginRequest(string email, string password) {
		StartWaitingForCallback();
		// Stored so that a success saves exactly the credentials sent, even if the fields changed
		// meanwhile.
		requestEmail = email;
		requestPassword = password;
		
		WWWForm form = new WWWForm();
		form.AddField("email", email);
		form.AddField("password", password);
		
		Debug.Log("Loging in with email=" + email);
		HTTP.Request request = new HTTP.Request(Online.GetURL("auth/authenticateWithEmail"), form);
		request.Send(LoginCallback);
	}

	private void LoginCallback(HTTP.Request request) {
		if (!waitingForCallback) {
			return;
		}
		
		HTTP.Response response = request.response;
		
		if (response.status == 200) {
			OnAuthenticatedWithEmail(MiniJsonExtensions.hashtableFromJson(response.Text));
		} else {
			StopWaitingForCallback();
			AlertViewController.Instance.Show(Localization.Instance.Localize("LoginEmailError"), null);
		}
	}

	private void OnAuthenticatedWithEmail(Hashtable jsonResponse) {
		Debug.Log("OnAuthenticatedWithEmail userId=" + jsonResponse["userId"] + " alias=" + jsonResponse["alias"]);
		
		// Save user data
		PlayerPrefs.SetString(Setting.EMAIL.ToString(), requestEmail);
		// Credentials are saved only after a successful response; AutoLogin reuses them on the
		// next Open.
		PlayerPrefs.SetString(Setting.PASSWORD.ToString(), requestPassword);
		PlayerPrefs.Save();
		
		Online.Instance.userId = long.Parse(jsonResponse["userId"].ToString());
		Online.Instance.alias = jsonResponse["alias"].ToString();
		
		// waitingForCallback stays true here, so Login, OpenRegister and ForgotPassword keep
		// returning early until Close resets it.
		Hide();
		connectOnlineViewController.Open();
	}

	public void OpenRegister() {
		if (waitingForCallback) {
			return;
		}
		Hide();
		registerEmailViewController.Open();
	}

	public void ForgotPassword() {
		if (waitingForCallback) {
			return;
		}
		Hide();
		forgotPasswordViewController.Open();
	}

	/// <summary>
	/// Hides every input while a request is in flight.
	/// </summary>
	private void StartWaitingForCallback() {
		waitingForCallback = true;
		spinner.SetActive(true);
		emailField.gameObject.SetActive(false);
		passwordField.gameObject.SetActive(false);
		forgotPasswordButton.gameObject.SetActive(false);
		loginButton.gameObject.SetActive(false);
		registerButton.gameObject.SetActive(false);
	}

	private void StopWaitingForCallback() {
		waitingForCallback = false;
		spinner.SetActive(false);
		emailField.gameObject.SetActive(true);
		passwordField.gameObject.SetActive(true);
		forgotPasswordButton.gameObject.SetActive(true);
		loginButton.gameObject.SetActive(true);
		registerButton.gameObject.SetActive(true);
	}
}
