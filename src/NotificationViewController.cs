/*
 * Shows queued messages one at a time in a panel, each for NOTIFICATION_TIME seconds, driven by
 * Update counting the timer down.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Shows short messages one after another, each for a few seconds.
/// </summary>
public class NotificationViewController : MonoBehaviour {

	public const float NOTIFICATION_TIME = 3f;

	public GameObject notificationPanel;
	public Text notificationLabel;

	private Queue<string> notifications = new Queue<string>();
	private float timer;

	public static NotificationViewController Instance {
		get {
			// Searches the scene on every access and gives null when no active controller exists.
			return FindObjectOfType<NotificationViewController>();
		}
	}

	public void QueueNotification(string text) {
		notifications.Enqueue(text);
	}

	void Update() {
		if (timer > 0f) {
			timer -= Time.deltaTime;
			if (timer > 0f) {
				return;
			}
			// Overshoot is dropped: with 0.01 left and a deltaTime of 0.02, a waiting message
			// takes over in this same frame with a full 3 seconds.
			notificationPanel.SetActive(false);
		}
		if (notifications.Count > 0) {
			notificationLabel.text = notifications.Dequeue();
			notificationPanel.SetActive(true);
			timer = NOTIFICATION_TIME;
		}
	}
}
