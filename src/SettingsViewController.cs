/*
 * A settings panel with a volume slider and a logout button. Volume changes are written to
 * PlayerPrefs and applied to the music at once, and the prefs are saved to disk on Close. Logout
 * deletes each stored login key and refreshes the UI. The logout button is interactable only while
 * IsConnected finds an email and password pair or any other login key.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SettingsViewController : MonoBehaviour, IFocusable {

	public GameObject settingsPanel;
	public Slider volumeSlider;
	public Button logoutButton;

	public GameViewController gameViewController;

	public AudioClip clickClip;

	public void Open() {
		FocusController.Instance.Push(this);
		settingsPanel.SetActive(true);
		UpdateUI();
	}

	public void Close() {
		FocusController.Instance.Remove(this);
		settingsPanel.SetActive(false);
		PlayerPrefs.Save();
	}

	public void Quit() {
		// Close runs first, so the prefs are saved and the focus is released before the game view
		// quits.
		Close();
		gameViewController.Quit ();
	}

	public void OnVolumeSliderValueChanged(float value) {
		PlayerPrefs.SetFloat(Setting.VOLUME.ToString(), value);
		SoundManager.Instance.UpdateMusicVolume(value);
	}
	public void OnVolumeSliderEndDrag()
	{
		SoundManager.Instance.PlaySound(clickClip);
	}

	private void UpdateUI() {
		// The volume defaults to 1 when it has never been saved.
		volumeSlider.value = PlayerPrefs.GetFloat(Setting.VOLUME.ToString(), 1);
		// The logout button may be unassigned, and then it is skipped.
		if(logoutButton != null) {
			logoutButton.interactable = IsConnected();
		}
	}

	public void Logout() {
		// The email and password are removed only when both exist, which matches IsConnected's
		// need for both.
		if(PlayerPrefs.HasKey(Setting.EMAIL.ToString()) && PlayerPrefs.HasKey(Setting.PASSWORD.ToString())) {
			Debug.Log("Logout email");
			PlayerPrefs.DeleteKey(Setting.EMAIL.ToString());
			PlayerPrefs.DeleteKey(Setting.PASSWORD.ToString());
		}
		if(PlayerPrefs.HasKey(Setting.GAME_CENTER.ToString())) {
			Debug.Log("Logout Game Center");
			PlayerPrefs.DeleteKey(Setting.GAME_CENTER.ToString());
		}
		if(PlayerPrefs.HasKey(Setting.GOOGLE_PLAY_GAME_SERVICES.ToString())) {
			Debug.Log("Logout Google Play");
			PlayerPrefs.DeleteKey(Setting.GOOGLE_PLAY_GAME_SERVICES.ToString());
		}
		if (PlayerPrefs.HasKey(Setting.FACEBOOK.ToString())) {
			Debug.Log ("Logout Facebook");
			PlayerPrefs.DeleteKey (Setting.FACEBOOK.ToString());
		}

		UpdateUI();

		AlertViewController.Instance.Show(Localization.Instance.Localize("LogoutSuccess"), null);
	}

	private bool IsConnected() {
		return ( PlayerPrefs.HasKey(Setting.EMAIL.ToString()) && PlayerPrefs.HasKey(Setting.PASSWORD.ToString()) ) || 
			(PlayerPrefs.HasKey(Setting.GAME_CENTER.ToString()) || PlayerPrefs.HasKey(Setting.GOOGLE_PLAY_GAME_SERVICES.ToString()) ) 
			|| (PlayerPrefs.HasKey (Setting.FACEBOOK.ToString ())) ;
	}
}
