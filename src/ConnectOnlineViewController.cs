using UnityEngine;

/// <summary>
/// Shown once signed in: connects to the realtime server, then opens the Profile scene.
/// </summary>
public class ConnectOnlineViewController : MonoBehaviour {

	public GameObject connectOnlinePanel;

	private bool connecting;

	public void Open() {
		connectOnlinePanel.SetActive(true);
		Online.Instance.Connect();
		connecting = true;
	}

	public void Close() {
		connecting = false;
		connectOnlinePanel.SetActive(false);
	}

	void Update() {
		if (!connecting || !Online.Instance.websocket.isDone) {
			return;
		}
		if (Online.Instance.websocket.connected) {
			connecting = false;
			Application.LoadLevel("Profile");
		} else {
			Close();
			AlertViewController.Instance.Show(Localization.Instance.Localize("ConnectOnlineError"));
		}
	}
}
