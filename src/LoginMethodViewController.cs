/*
 * Runs the online-login screen, where the player picks Game Center, Google Play Game Services,
 * Facebook or email. Each social path signs in with the platform, then posts the platform id to
 * the game server's authenticate endpoint. A failed first authenticate falls through to the
 * register endpoint and one more authenticate. A failed second authenticate clears the remembered
 * choice and shows an alert. Every step shares the waitingForCallback flag, and on success the
 * server's userId and alias go into Online.Instance and the connect screen opens.
 */
using System.Collections;
using Facebook;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LoginMethodViewController : MonoBehaviour, IFocusable
{
	/// <summary>
	/// Sent as the "password" field together with the Game Center id, in both the authenticate and
	/// register requests.
	/// </summary>
	public const string GAME_CENTER_PASSWORD = "GAME_CENTER_PASSWORD_PLACEHOLDER";
	public const string GOOGLE_PLAY_GAME_SERVICES_PASSWORD = "GOOGLE_PLAY_GAME_SERVICES_PASSWORD_PLACEHOLDER";
	public const string FACEBOOK_PASSWORD = "FACEBOOK_PASSWORD_PLACEHOLDER";
	
	public GameObject loginMethodPanel;
	public GameObject gameCenterButton;
	public GameObject googlePlayGameServicesButton;
	public GameObject facebookButton;
	public GameObject emailButton;
	public GameObject spinner;
	public LoginEmailViewController loginEmailViewController;
	public ConnectOnlineViewController connectOnlineViewController;

	/// <summary>
	/// True from StartWaitingForCallback until StopWaitingForCallback. While it is set, the Login*
	/// entry points return at once. Every async callback also checks it, so a reply that arrives
	/// after Close or after an error does nothing.
	/// </summary>
	bool waitingForCallback;
	
	void Start()
	{
		// The Game Center button starts hidden, and StopWaitingForCallback never shows it again,
		// so only the Google Play, Facebook and email buttons are offered.
		gameCenterButton.SetActive(false);
		googlePlayGameServicesButton.SetActive(true);
		// Activate makes Play Games the Social platform, so Social.localUser below refers to the
		// Play Games user.
		GooglePlayGames.PlayGamesPlatform.Activate();
		// FB.Init is asynchronous. Until it completes, LoginFacebook returns without doing
		// anything and AutoLogin skips the Facebook branch.
		FB.Init(() => Debug.Log("Facebook initialized"));
	}
	
	public void Open()
	{
		// Pushes this view onto the focus stack before showing the panel. It then tries to resume
		// the last successful login method without input from the user.
		FocusController.Instance.Push(this);
		loginMethodPanel.SetActive(true);
        AutoLogin();
	}
	
	public void Close()
	{
        // Clearing the waiting state first means any request still in flight is dropped by its
        // callback's guard. It also means the buttons are restored the next time the panel opens.
        if (waitingForCallback) {
            StopWaitingForCallback();
        }
		FocusController.Instance.Remove(this);
		loginMethodPanel.SetActive(false);
	}
	
	public void Show()
	{
		loginMethodPanel.SetActive(true);
	}
	
	void Hide()
	{
		loginMethodPanel.SetActive(false);
	}
	
	/// <summary>
	/// Checks stored logins in a fixed order (email, Game Center, Google Play, Facebook) and
	/// resumes only the first that still applies. A stored platform flag whose platform session has
	/// ended is deleted, and the next branch is tried. Resumed platform logins pass registerIfFail
	/// false, because the flag is only saved after the server has accepted the account. If nothing
	/// matches, the panel stays open for a manual choice.
	/// </summary>
	void AutoLogin()
	{
		if (PlayerPrefs.HasKey(Setting.EMAIL.ToString()) && PlayerPrefs.HasKey(Setting.PASSWORD.ToString())) {
			LoginEmail();
			return;    
		}
		if (PlayerPrefs.HasKey(Setting.GAME_CENTER.ToString())) {
			if (!Social.localUser.authenticated) {
				PlayerPrefs.DeleteKey(Setting.GAME_CENTER.ToString());
			} else {
				StartWaitingForCallback();
				AuthGameCenter(false);
				return;
			}
		}
		if (PlayerPrefs.HasKey(Setting.GOOGLE_PLAY_GAME_SERVICES.ToString())) {
			if (!Social.localUser.authenticated) {
				PlayerPrefs.DeleteKey(Setting.GOOGLE_PLAY_GAME_SERVICES.ToString());
			} else {
				StartWaitingForCallback();
				AuthGooglePlayGameServices(false);
				return;
			}
		}
		// If FB.Init has not finished yet, the stored flag is kept rather than deleted, so a later
		// Open can still use it.
		if (PlayerPrefs.HasKey(Setting.FACEBOOK.ToString()) && FB.IsInitialized) {
			if (!FB.IsLoggedIn) {
				PlayerPrefs.DeleteKey(Setting.FACEBOOK.ToString());
			} else {
				StartWaitingForCallback();
				AuthFacebook(false);
				return;
			}
		}
	}
	
	//
	// Game Center
	//
	
	public void LoginGameCenter()
	{
		// Ignores taps while another login chain is running. The flag is set before Authenticate
		// so that the sign-in callback passes its guard. A user who is already signed in skips
		// straight to server authentication.
		if (waitingForCallback) {
			return;
		}
		StartWaitingForCallback();
		if (!Social.localUser.authenticated) {
			Debug.Log("Logging in Game Center...");
			Social.localUser.Authenticate(GameCenterLoginCallback);
		} else {
			Debug.Log("Game Center already logged in");
			OnGameCenterLoggedIn();
		}
	}
	
	/// <summary>
	/// On failure this ends the wait, which restores the buttons, and shows the localized error.
	/// </summary>
	void GameCenterLoginCallback(bool success)
	{
		if (!waitingForCallback) {
			return;
		}
		if (success) {
			OnGameCenterLoggedIn();
		} else {
			StopWaitingForCallback();
			AlertViewController.Instance.Show(Localization.Instance.Localize("GameCenterError"));
		}
	}
	
	void OnGameCenterLoggedIn()
	{
		Debug.Log("OnGameCenterLoggedIn userId="+Social.localUser.id+" alias="+Social.localUser.userName);
		AuthGameCenter(true);
	}
	
	/// <summary>
	/// registerIfFail picks the callback. True (a fresh sign-in) lets a failed reply fall through
	/// to registration; false (auto-login, or just after registering) treats a failure as final.
	/// Example: a new user taps Game Center, the first authenticate fails, registration succeeds,
	/// and AuthGameCenter(false) then succeeds and closes the screen.
	/// </summary>
	void AuthGameCenter(bool registerIfFail)
	{
		Debug.Log("Authenticating with Game Center... (registerIfFail="+registerIfFail+")");
		WWWForm form = new WWWForm();
		form.AddField("gameCenterId", Social.localUser.id);
		form.AddField("password", GAME_CENTER_PASSWORD);
		HTTP.Request request = new HTTP.Request(Online.GetURL("auth/authenticateWithGameCenter"), form);
		if (registerIfFail) {
			request.Send(FirstAuthGameCenterCallback);
		} else {
			request.Send(SecondAuthGameCenterCallback);
		}    
	}

	void FirstAuthGameCenterCallback(HTTP.Request request)
	{
		if (!waitingForCallback) {
			return;
		}
		Debug.Log("FirstAuthGameCenterCallback");
		
		var response = request.response;
		// Any non-200 status, not only an unknown account, leads to a registration attempt.
		if (response.status == 200) {
			OnAuthenticatedWithGameCenter(MiniJsonExtensions.hashtableFromJson(response.Text));
		} else {
			RegisterGameCenter();
		}
	}
	
	void SecondAuthGameCenterCallback(HTTP.Request request)
	{
		if (!waitingForCallback) {
			return;
		}
		Debug.Log("SecondAuthGameCenterCallback");
		
		var response = request.response;
		if (response.status == 200) {
			OnAuthenticatedWithGameCenter(MiniJsonExtensions.hashtableFromJson(response.Text));
		} else {
			// Removing the flag stops AutoLogin from retrying this method on the next Open.
			PlayerPrefs.DeleteKey(Setting.GAME_CENTER.ToString());
			StopWaitingForCallback();
			AlertViewController.Instance.Show(Localization.Instance.Localize("GameCenterError"));
		}
	}
	
	/// <summary>
	/// The userId and alias keys must both be present in the reply. A missing key makes ToString
	/// throw, and a non-numeric userId makes long.Parse throw, before Close runs.
	/// </summary>
	void OnAuthenticatedWithGameCenter(Hashtable jsonResponse)
	{
		Debug.Log("OnAuthenticatedWithGameCenter userId="+jsonResponse["userId"]+" alias="+jsonResponse["alias"]);
		// Saved before Close so that AutoLogin picks this method on a later Open.
		PlayerPrefs.SetString(Setting.GAME_CENTER.ToString(), "true");
		PlayerPrefs.Save();
		Online.Instance.userId = long.Parse(jsonResponse["userId"].ToString());
		Online.Instance.alias = jsonResponse["alias"].ToString();
		Close();
		connectOnlineViewController.Open();
	}
	
	/// <summary>
	/// Uses the platform user name as the alias. On success, the callback runs a second
	/// authenticate instead of reading user data from this reply.
	/// </summary>
	void RegisterGameCenter()
	{
		Debug.Log("Registering with Game Center...");
		
		WWWForm form = new WWWForm();
		form.AddField("gameCenterId", Social.localUser.id);
		form.AddField("alias", Social.localUser.userName);
		form.AddField("password", GAME_CENTER_PASSWORD);
		
		HTTP.Request request = new HTTP.Request(Online.GetURL("auth/registerWithGameCenter"), form);
		request.Send(RegisterGameCenterCallback);
	}
	
	void RegisterGameCenterCallback(HTTP.Request request)
	{
		if (!waitingForCallback) {
			return;
		}
		Debug.Log("RegisterGameCenterCallback");
		
		var response = request.response;
		if (response.status == 200) {
			AuthGameCenter(false);
		} else {
			StopWaitingForCallback();
			AlertViewController.Instance.Show(Localization.Instance.Localize("GameCenterError"));
		}
	}
	
	//
	// Google Play Game Services
	//
	
	public void LoginGooglePlayGameServices()
	{
		// Follows the same chain as Game Center, using the Google Play endpoints, id field and
		// error text.
		if (waitingForCallback) {
			return;
		}
		StartWaitingForCallback();
		if (!Social.localUser.authenticated) {
			Debug.Log("Logging in Google Play...");
			Social.localUser.Authenticate(GooglePlayGameServicesLoginCallback);
		} else {
			Debug.Log("Google Play already logged in");
			OnGooglePlayGameServicesLoggedIn();
		}
	}
	
	void GooglePlayGameServicesLoginCallback(bool success)
	{
		if (!waitingForCallback) {
			return;
		}
		if (success) {
			OnGooglePlayGameServicesLoggedIn();
		} else {
			StopWaitingForCallback();
			AlertViewController.Instance.Show(Localization.Instance.Localize("GooglePlayGameServicesError"));
		}
	}
	
	void OnGooglePlayGameServicesLoggedIn()
	{
		Debug.Log("OnGooglePlayGameServicesLoggedIn userId="+Social.localUser.id+" alias="+Social.localUser.userName);
		AuthGooglePlayGameServices(true);
	}

	void AuthGooglePlayGameServices(bool registerIfFail)
	{
		Debug.Log("Authenticating with Google Play... (registerIfFail="+registerIfFail+")");
		WWWForm form = new WWWForm();
		// Social.localUser is the Play Games user, because Start activated that platform.
		form.AddField("googlePlayGameServicesId", Social.localUser.id);
		form.AddField("password", GOOGLE_PLAY_GAME_SERVICES_PASSWORD);
		HTTP.Request request = new HTTP.Request(Online.GetURL("auth/authenticateWithGooglePlayGameServices"), form);
		if (registerIfFail) {
			request.Send(FirstAuthGooglePlayGameServicesCallback);
		} else {
			request.Send(SecondAuthGooglePlayGameServicesCallback);
		}    
	}

	void FirstAuthGooglePlayGameServicesCallback(HTTP.Request request)
	{
		if (!waitingForCallback) {
			return;
		}
		Debug.Log("FirstAuthGooglePlayGameServicesCallback");
		
		var response = request.response;
		if (response.status == 200) {
			OnAuthenticatedWithGooglePlayGameServices(MiniJsonExtensions.hashtableFromJson(response.Text));
		} else {
			RegisterGooglePlayGameServices();
		}
	}
	
	void SecondAuthGooglePlayGameServicesCallback(HTTP.Request request)
	{
		if (!waitingForCallback) {
			return;
		}
		Debug.Log("SecondAuthGooglePlayGameServicesCallback");
		
		var response = request.response;
		if (response.status == 200) {
			OnAuthenticatedWithGooglePlayGameServices(MiniJsonExtensions.hashtableFromJson(response.Text));
		} else {
			PlayerPrefs.DeleteKey(Setting.GOOGLE_PLAY_GAME_SERVICES.ToString());
			StopWaitingForCallback();
			AlertViewController.Instance.Show(Localization.Instance.Localize("GooglePlayGameServicesError"));
		}
	}
	
	void OnAuthenticatedWithGooglePlayGameServices(Hashtable jsonResponse)
	{
		Debug.Log("OnAuthenticatedWithGooglePlayGameServices userId="+jsonResponse["userId"]+" alias="+jsonResponse["alias"]);
		PlayerPrefs.SetString(Setting.GOOGLE_PLAY_GAME_SERVICES.ToString(), "true");
		PlayerPrefs.Save();
		Online.Instance.userId = long.Parse(jsonResponse["userId"].ToString());
		Online.Instance.alias = jsonResponse["alias"].ToString();
		Close();
		connectOnlineViewController.Open();
	}
	
	void RegisterGooglePlayGameServices()
	{
		Debug.Log("Registering with Google Play...");
		
		WWWForm form = new WWWForm();
		form.AddField("googlePlayGameServicesId", Social.localUser.id);
		form.AddField("alias", Social.localUser.userName);
		form.AddField("password", GOOGLE_PLAY_GAME_SERVICES_PASSWORD);
		
		HTTP.Request request = new HTTP.Request(Online.GetURL("auth/registerWithGooglePlayGameServices"), form);
		request.Send(RegisterGooglePlayGameServicesCallback);
	}
	
	void RegisterGooglePlayGameServicesCallback(HTTP.Request request)
	{
		if (!waitingForCallback) {
			return;
		}
		Debug.Log("RegisterGooglePlayGameServicesCallback");
		
		var response = request.response;
		if (response.status == 200) {
			AuthGooglePlayGameServices(false);
		} else {
			StopWaitingForCallback();
			AlertViewController.Instance.Show(Localization.Instance.Localize("GooglePlayGameServicesError"));
		}
	}

	//
	// Facebook
	//
	
	public void LoginFacebook()
	{
		if (waitingForCallback) {
			return;
		}
		// Checked after the waiting guard but before StartWaitingForCallback, so an early tap
		// leaves the buttons visible rather than stuck behind the spinner.
		if (!FB.IsInitialized) {
			Debug.Log("Facebook not initialized yet");
			return;
		}
		StartWaitingForCallback();
		if (!FB.IsLoggedIn) {
			Debug.Log("Logging in Facebook...");
			// Requests these read permissions. The callback judges success by FB.IsLoggedIn, not
			// by the result object.
			FB.Login("public_profile,email,user_friends", FacebookLoginCallback);
		} else {
			Debug.Log("Facebook already logged in");
			OnFacebookLoggedIn();
		}
	}
	
	void FacebookLoginCallback(FBResult result)
	{
		if (!waitingForCallback) {
			return;
		}
		// A cancelled or failed dialog leaves FB.IsLoggedIn false, so both end up on the error
		// branch.
		if (FB.IsLoggedIn) {
			OnFacebookLoggedIn();
		} else {
			Debug.Log("error="+result.Error);
			StopWaitingForCallback();
			AlertViewController.Instance.Show(Localization.Instance.Localize("FacebookError"));
		}
	}
	
	void OnFacebookLoggedIn()
	{
		Debug.Log("OnFacebookLoggedIn userId="+FB.UserId);
		AuthFacebook(true);
	}
	
	void AuthFacebook(bool registerIfFail)
	{
		Debug.Log("Authenticating with Facebook... (registerIfFail="+registerIfFail+")");
		WWWForm form = new WWWForm();
		form.AddField("facebookId", FB.UserId);
		form.AddField("password", FACEBOOK_PASSWORD);
		HTTP.Request request = new HTTP.Request(Online.GetURL("auth/authenticateWithFacebook"), form);
		if (registerIfFail) {
			request.Send(FirstAuthFacebookCallback);
		} else {
			request.Send(SecondAuthFacebookCallback);
		}    
	}

	void FirstAuthFacebookCallback(HTTP.Request request)
	{
		if (!waitingForCallback) {
			return;
		}
		Debug.Log("FirstAuthFacebookCallback");
		
		var response = request.response;
		if (response.status == 200) {
            OnAuthenticatedWithFacebook(MiniJsonExtensions.hashtableFromJson(response.Text));
		} else {
			// Unlike the other platforms, a failed first authenticate detours through a Graph API
			// call that builds the alias before registering.
			FetchFacebookName();
		}
	}

	void SecondAuthFacebookCallback(HTTP.Request request)
	{
		if (!waitingForCallback) {
			return;
		}
		Debug.Log("SecondAuthFacebookCallback");
		
		var response = request.response;
		if (response.status == 200) {
            OnAuthenticatedWithFacebook(MiniJsonExtensions.hashtableFromJson(response.Text));
		} else {
			PlayerPrefs.DeleteKey(Setting.FACEBOOK.ToString());
			StopWaitingForCallback();
			AlertViewController.Instance.Show(Localization.Instance.Localize("FacebookError"));
		}
	}

    void OnAuthenticatedWithFacebook(Hashtable jsonResponse)
    {
        Debug.Log("OnAuthenticatedWithFacebook userId="+jsonResponse["userId"]+" alias="+jsonResponse["alias"]);
        PlayerPrefs.SetString(Setting.FACEBOOK.ToString(), "true");
        PlayerPrefs.Save();
        Online.Instance.userId = long.Parse(jsonResponse["userId"].ToString());
        Online.Instance.alias = jsonResponse["alias"].ToString();
        Close();
        connectOnlineViewController.Open();
    }
	
	void FetchFacebookName()
	{
		Debug.Log("Fetching Facebook name...");
		FB.API("/me?fields=first_name,last_name", Facebook.HttpMethod.GET, FetchFacebookNameCallback);
	}
	
	void FetchFacebookNameCallback(FBResult result)
	{
		if (!waitingForCallback) {
			return;
		}
		Debug.Log("FetchFacebookNameCallback");
		
		// A Graph error ends the chain here and restores the buttons.
		if (result.Error != null) {
			Debug.Log(result.Error);
			StopWaitingForCallback();
			AlertViewController.Instance.Show(Localization.Instance.Localize("FacebookError"));
			return;
		}
		
		Hashtable dict = MiniJsonExtensions.hashtableFromJson(result.Text);
		// Joins first and last name with a space; for example, "Ada" and "Lovelace" give "Ada
		// Lovelace". A missing field concatenates as an empty string, because string concatenation
		// treats null as empty.
		string alias = dict["first_name"] + " " + dict["last_name"];
		Debug.Log("alias="+alias);
		RegisterFacebook(alias);
	}
	
	void RegisterFacebook(string alias)
	{
		Debug.Log("Registering with Facebook...");
		
		WWWForm form = new WWWForm();
		form.AddField("facebookId", FB.UserId);
		form.AddField("alias", alias);
		form.AddField("password", FACEBOOK_PASSWORD);
		
		HTTP.Request request = new HTTP.Request(Online.GetURL("auth/registerWithFacebook"), form);
		request.Send(RegisterFacebookCallback);
	}

	void RegisterFacebookCallback(HTTP.Request request)
	{
		if (!waitingForCallback) {
			return;
		}
		Debug.Log("RegisterFacebookCallback");
		
		var response = request.response;
		if (response.status == 200) {
			// The Facebook id is already known, so no second login dialog is needed.
			AuthFacebook(false);
		} else {
			StopWaitingForCallback();
			AlertViewController.Instance.Show(Localization.Instance.Localize("FacebookError"));
		}
	}

	//
	// Email
	//

	public void LoginEmail()
	{
		// Email login sets no waiting state and is handed to another view. The panel is only
		// hidden, not closed, so it stays on the focus stack and Show can bring it back.
		if (waitingForCallback) {
			return;
		}
		Hide();
		loginEmailViewController.Open();
	}
	
	//
	// Waiting
	//
	
	void StartWaitingForCallback()
	{
		// Hides every method button while the spinner runs, so a second chain cannot be started
		// from the UI.
		waitingForCallback = true;
		spinner.SetActive(true);
		gameCenterButton.SetActive(false);
		googlePlayGameServicesButton.SetActive(false);
		facebookButton.SetActive(false);
		emailButton.SetActive(false);
	}
	
	void StopWaitingForCallback()
	{
		waitingForCallback = false;
		spinner.SetActive(false);
		// Restores every button except Game Center, which stays hidden as Start left it.
		googlePlayGameServicesButton.SetActive(true);
		facebookButton.SetActive(true);
		emailButton.SetActive(true);
	}
}
