/*
 * Sets the Data.Instance online and cpu flags, which the Layout scene reads to choose between a
 * local two-player game and a game against the CPU, then loads Layout.
 */
using UnityEngine;

public class LocalGameViewController : MonoBehaviour, IFocusable {

	public GameObject localGamePanel;

	public void Open() {
		FocusController.Instance.Push(this);
		localGamePanel.SetActive(true);
	}
	
	public void Close() {
		FocusController.Instance.Remove(this);
		localGamePanel.SetActive(false);
	}

	public void Human() {
		Data.Instance.online = false;
		Data.Instance.cpu = false;
		Application.LoadLevel("Layout");
	}

	public void Cpu() {
		Data.Instance.online = false;
		Data.Instance.cpu = true;
		Application.LoadLevel("Layout");
	}
}
