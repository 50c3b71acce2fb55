/*
 * Drives the automatch flow. Open joins the automatch queue room with the grid layout, and
 * HandleMessage receives parsed server messages that move a small state machine. A found match
 * starts a confirm window whose slider drains over ConfirmDelay seconds; Confirm answers the
 * server, and StartMatch stores the match in Data and loads the Game scene. Leaving the queue
 * means joining the NO_MANS_LAND room; when JoinRoomSuccess arrives while leavingAutomatchQueue is
 * set, the panel hides and the layout is re-enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SearchingGameViewController : MonoBehaviour {
	public GameObject searchingGamePanel;
	public LayoutViewController layoutViewController;
	public GameObject spinner;
	public Toggle confirmToggle;
	public Slider confirmSlider;
	public Button confirmButton;
	public Button cancelButton;

	public Hashtable gridLayout;

	public AudioClip matchFoundClip;

	private enum State {
		NONE, WAITING_FOR_AUTOMATCH, WAITING_FOR_CONFIRM, CONFIRMED, CANCELED
	};
	/// <summary>
	/// Starts as NONE, the enum's default.
	/// </summary>
	private State state;

	private float matchFoundTime;
	private int confirmDelay;
	/// <summary>
	/// Set only while a request to leave the queue is pending, so JoinRoomSuccess is acted on only
	/// as the reply to that request.
	/// </summary>
	private bool leavingAutomatchQueue;

	private void Update()
	{
		if(state == State.WAITING_FOR_CONFIRM || state == State.CONFIRMED || state == State.CANCELED) {
			// The slider goes from 1 when the match is found to 0 after confirmDelay seconds.
			// Example: with a delay of 10 and 4 seconds elapsed, 1 - 0.4 = 0.6. It keeps draining
			// after Confirm or Cancel, until the state changes.
			confirmSlider.value = 1f - Mathf.Max(0f, (Time.realtimeSinceStartup - matchFoundTime) / confirmDelay);
		}
	}

	public void HandleMessage(string command, Hashtable ht) {
		if (command.Equals ("AutomatchFound")) {
			// This local shadows the field; AutomatchFound stores it into the field.
			int confirmDelay = int.Parse (ht ["ConfirmDelay"].ToString ());
			AutomatchFound (confirmDelay);
		} else if (command.Equals ("StartMatch")) {
			Data.Instance.matchId = ht ["MatchId"].ToString ();
			Data.Instance.game = (Hashtable)ht ["Game"];
			Data.Instance.rejoining = false;
			Application.LoadLevel ("Game");
		} else if (command.Equals ("AutomatchError")) {
			
		} else if (command.Equals ("AutomatchCanceled")) {
			bool keepSearching = bool.Parse (ht ["KeepSearching"].ToString ());
			// Keep searching means the other side did not confirm, so the view returns to waiting.
			// Otherwise this player did not confirm, and closing the alert leaves the queue.
			if (keepSearching) {
				ChangeState (State.WAITING_FOR_AUTOMATCH);
				NotificationViewController.Instance.QueueNotification (Localization.Instance.Localize ("AutomatchCanceledOthersDidNotConfirm"));
			} else {
				ChangeState (State.NONE);
				AlertViewController.Instance.Show (Localization.Instance.Localize ("AutomatchCanceledYouDidNotConfirm"), LeaveAutomatchQueue);
			}
		} else if (command.Equals ("JoinRoomSuccess")) {
			if (leavingAutomatchQueue) {
				leavingAutomatchQueue = false;

				ChangeState(State.NONE);
				layoutViewController.EnableLayout();
			}
		}
	}

	public void Open() {
		Online.Instance.Send (MessageFactory.CreateJoinRoomMessage (Online.AUTOMATCH_QUEUE_ID, new Hashtable { { "GridLayout", gridLayout } }));
		ChangeState(State.WAITING_FOR_AUTOMATCH);
	}

	public void Confirm() {
		if(state == State.WAITING_FOR_CONFIRM) {
			Online.Instance.Send(MessageFactory.CreateConfirmAutomatchMessage());
			ChangeState(State.CONFIRMED);
		}
	}

	public void Cancel() {
		// In the queue, cancelling sends the leave request at once. During the confirm window no
		// message is sent, and the state changes only when an AutomatchCanceled message arrives.
		if(state == State.WAITING_FOR_AUTOMATCH) {
			LeaveAutomatchQueue ();
			ChangeState(State.CANCELED);
		} else if(state == State.WAITING_FOR_CONFIRM) {
			ChangeState(State.CANCELED);
		} 
	}

	private void LeaveAutomatchQueue() {
		leavingAutomatchQueue = true;
		Online.Instance.Send(MessageFactory.CreateJoinRoomMessage(Online.NO_MANS_LAND_ID));
	}

	/// <summary>
	/// Only NONE and WAITING_FOR_AUTOMATCH change the panel's visibility; the later states only
	/// adjust the toggle and buttons set up by WAITING_FOR_CONFIRM.
	/// </summary>
	private void ChangeState(State newState) {
		this.state = newState;
		if (this.state == State.NONE) {
			searchingGamePanel.SetActive (false);
		} else if (this.state == State.WAITING_FOR_AUTOMATCH) {
			searchingGamePanel.SetActive(true);
			spinner.SetActive(true);
			confirmToggle.gameObject.SetActive(false);
			confirmSlider.gameObject.SetActive(false);
			confirmButton.interactable = false;
			cancelButton.interactable = true;
		} else if (this.state == State.WAITING_FOR_CONFIRM) {
			spinner.SetActive(false);
			confirmToggle.isOn = false;
			confirmToggle.gameObject.SetActive(true);
			confirmSlider.gameObject.SetActive(true);
			confirmSlider.value = 1f;
			confirmButton.interactable = true;
			cancelButton.interactable = true;
		} else if (this.state == State.CONFIRMED) {
			confirmToggle.isOn = true;
			confirmButton.interactable = false;
			cancelButton.interactable = false;
		} else if (this.state == State.CANCELED) {
			confirmToggle.isOn = false;
			confirmButton.interactable = false;
			cancelButton.interactable = false;
		}
	}

	private void AutomatchFound(int delay) {
		// Real time is used, so the confirm countdown ignores Time.timeScale.
		matchFoundTime = Time.realtimeSinceStartup;
		confirmDelay = delay;

		ChangeState(State.WAITING_FOR_CONFIRM);

		SoundManager.Instance.PlaySound(matchFoundClip);
	}
}
