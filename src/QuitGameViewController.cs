/*
 * Shows a quit confirmation panel, registered with the focus controller while open, and exits the
 * application when confirmed.
 */
using UnityEngine;

public class QuitGameViewController : MonoBehaviour, IFocusable {

	public GameObject quitGamePanel;

	public void Open() {
		FocusController.Instance.Push(this);
		quitGamePanel.SetActive(true);
	}

	public void Close() {
		FocusController.Instance.Remove(this);
		quitGamePanel.SetActive(false);
	}

	public void QuitGame() {
		Debug.Log("QuitGame");
		Application.Quit();
	}
}
