/*
 * Shows the online player's profile. On start it asks the server for player stats. Each frame it
 * polls Online for one incoming message, and a PlayerStats reply fills the labels, the lives
 * display and the recharge countdown. Update also sends a ping every Online.PING_TIME seconds and
 * counts unanswered ones, which a Pong resets. Stats are requested again when the countdown ends,
 * after a rewarded ad's free-life request succeeds, and after a purchase or restore. The hasLife,
 * hasRank and purchasedLifeLimitUpgrade flags from the latest stats decide what Play,
 * OpenLeaderboard and OpenShop do.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using System;
using System.Collections;

public class ProfileViewController : MonoBehaviour, IFocusable {

	public Text playerNameLabel;
	public Text levelLabel;
	public Text rankLabel;
	public Text winLoseLabel;
	public Text pointsLabel;
	public Slider levelSlider;
	public Text livesLabel;
	public Text rechargeTimerLabel;
	public Text extraLivesLabel;
	public Button watchAdButton;
	public GameObject bottomLayout;

	public GameObject mainLayout;
	public GameObject spinner;

	public GameObject noLivesPanel;

	public GameObject purchaseDonePanel;
	public Text purchaseDoneTitleLabel;
	public Text purchaseDoneMessageLabel;

	public ShopViewController shopViewController;
	public LeaderboardViewController leaderboardViewController;

	/// <summary>
	/// rechargeTimer holds the seconds left as reported by the latest stats, and
	/// rechargeTimerStartedAt holds the realtimeSinceStartup at which they arrived, so the time
	/// remaining is rechargeTimer minus the time elapsed since then.
	/// </summary>
	private float rechargeTimer;
	private float rechargeTimerStartedAt;
	private bool rechargeTimerRunning;

	private bool hasLife;
	private bool purchasedLifeLimitUpgrade;
	private bool hasRank;

	/// <summary>
	/// Raised on every ping sent and reset to zero by a Pong; SendPing gives up on the connection
	/// when it reaches 4.
	/// </summary>
	private int unansweredPings;
	private float pingTimer = Online.PING_TIME;

	void Start () {
		FocusController.Instance.Push(this);

		// The main layout stays hidden behind the spinner until the first PlayerStats reply fills
		// it in.
		mainLayout.SetActive(false);
		spinner.SetActive(true);

		Online.Instance.Send(MessageFactory.CreateGetPlayerStatsMessage());

		// This is checked only once, at start; WatchAd checks readiness again before showing an
		// ad.
		if(!Advertisement.isReady("rewardedVideoZone")) {
			watchAdButton.interactable = false;
		}
	}

	// Update is called once per frame
	void Update () {
		// At most one message is handled per frame, and a null result means nothing is waiting.
		string message = Online.Instance.GetMessage();
		if (message != null) {
			OnWebsocketMessageReceived(message);
		}


		pingTimer -= Time.deltaTime;
		if (pingTimer <= 0) {
			SendPing();
			pingTimer = Online.PING_TIME;
		}

		if (rechargeTimerRunning) {
			UpdateRechargeTimer();
			// Example: stats report 90 seconds at real time 100; at real time 190 the result is 0,
			// so the countdown stops and fresh stats are requested, and their reply restarts it if
			// lives are still below the maximum.
			float timer = rechargeTimer - (Time.realtimeSinceStartup - rechargeTimerStartedAt);
			if (timer <= 0f) {
				rechargeTimerRunning = false;
				Online.Instance.Send(MessageFactory.CreateGetPlayerStatsMessage());
			}
		}
	}

	private void OnWebsocketMessageReceived(string message) {
		Hashtable ht = message.hashtableFromJson();
		// Every message must carry a Command, and commands not listed here are ignored.
		string command = ht ["Command"].ToString ();

		if(command.Equals("Ping")) {
			Online.Instance.Send(MessageFactory.CreatePongMessage());
		}
		else if(command.Equals("Pong")) {
			unansweredPings = 0;
		}
		else if(command.Equals("PlayerStats")) {
			// Each field goes through Parse, so a missing key or a malformed value throws and the
			// rest of the update is skipped.
			int level = int.Parse(ht ["Level"].ToString ());
			int rank = int.Parse(ht ["Rank"].ToString ());
			int rankPercentage = int.Parse(ht ["RankPercentage"].ToString ());
			int wins = int.Parse(ht ["Wins"].ToString ());
			int losses = int.Parse(ht ["Losses"].ToString ());
			int points = int.Parse(ht ["Points"].ToString ());
			int levelLimit = int.Parse(ht ["LevelLimit"].ToString ());
			float levelRatio = float.Parse(ht ["LevelRatio"].ToString ());
			int lives = int.Parse(ht ["Lives"].ToString ());
			int maxLives = int.Parse(ht ["MaxLives"].ToString ());
			int extraLives = int.Parse(ht ["ExtraLives"].ToString ());
			bool infiniteLives = bool.Parse(ht ["InfiniteLives"].ToString ());

			playerNameLabel.text = Online.Instance.alias;
			levelLabel.text = string.Format(Localization.Instance.Localize("ProfileLevel"), level);
			// The server's rank is zero-based and negative means unranked; rank 0 is shown as 1.
			if(rank >= 0) {
				hasRank = true;
				rankLabel.text = string.Format(Localization.Instance.Localize("ProfileRank"), rank+1, rankPercentage);
			} else {
				hasRank = false;
				rankLabel.text = string.Format(Localization.Instance.Localize("ProfileUnranked"));
			}

			winLoseLabel.text = string.Format(Localization.Instance.Localize("ProfileWinLose"), wins, losses);
			pointsLabel.text = string.Format(Localization.Instance.Localize("ProfilePoints"), points, levelLimit);
			levelSlider.value = levelRatio;

			//lives
			if(infiniteLives) {
				livesLabel.text = Localization.Instance.Localize("ProfileLivesInfinite");
				extraLivesLabel.gameObject.SetActive(false);
				rechargeTimerLabel.gameObject.SetActive(false);
				bottomLayout.SetActive(false);
			} else {
				livesLabel.text = string.Format(Localization.Instance.Localize ("ProfileLives"), lives, maxLives);
				extraLivesLabel.gameObject.SetActive (true);
				extraLivesLabel.text = string.Format (Localization.Instance.Localize ("ProfileExtraLives"), extraLives);
				rechargeTimerLabel.gameObject.SetActive(true);
				bottomLayout.SetActive(true);
			}
			// Any regular life, any extra life or infinite lives lets Play start a match.
			if(lives > 0 || extraLives > 0 || infiniteLives) {
				hasLife = true;
			} else {
				hasLife = false;
			}

			//upgrades
			if(maxLives == 5) {
				purchasedLifeLimitUpgrade = true;
			} else {
				purchasedLifeLimitUpgrade = false;
			}

			//recharge timer
			rechargeTimer = float.Parse(ht ["RechargeTimer"].ToString ());
			// Each stats reply restarts the countdown from its own RechargeTimer value.
			rechargeTimerStartedAt = Time.realtimeSinceStartup;
			// The countdown runs only while lives are below the maximum and not infinite.
			if(lives < maxLives && !infiniteLives) {
				rechargeTimerRunning = true;
			} else {
				rechargeTimerRunning = false;
			}
			// Called once here so the label is correct even when the countdown is not running.
			UpdateRechargeTimer();

			mainLayout.SetActive(true);
			spinner.SetActive(false);
		}
	}

	public void Close() {
		Online.Instance.Disconnect();
		Application.LoadLevel ("Menu");
	}

	public void Play() {
		// The online flag in Data is set before the Layout scene loads; without a life, the
		// no-lives panel appears instead.
		if(hasLife) {
			Data.Instance.online = true;
			Application.LoadLevel("Layout");
		} else {
			noLivesPanel.SetActive(true);
		}
	}

	public void OpenLeaderboard() {
		leaderboardViewController.Open(hasRank);
	}

	public void OpenShop() {
		// Hides the no-lives panel, so the shop can be reached from it without leaving it open
		// underneath.
		noLivesPanel.SetActive(false);
		shopViewController.Open(purchasedLifeLimitUpgrade);
	}

	public void WatchAd() {
		if(Advertisement.isReady("rewardedVideoZone")) {
			Advertisement.Show("rewardedVideoZone", new ShowOptions {
				pause = true,
				resultCallback = result => {
					// Only a fully watched ad requests the free life; a skipped or failed ad sends
					// nothing.
					if(result == ShowResult.Finished) {
						SendFreeLifeRequest();
					}
				}
			});
		}
	}

	private void SendFreeLifeRequest() {
		WWWForm form = new WWWForm();
		form.AddField ("userId", Online.Instance.userId.ToString());
		HTTP.Request request = new HTTP.Request(Online.GetURL("battleship/giveFreeLife"), form);
		request.Send( (HTTP.Request r) => {
			FreeLifeRequestCallback (r);
		});
	}

	private void FreeLifeRequestCallback(HTTP.Request request) {
		HTTP.Response response = request.response; 
		// On status 200 the stats are refreshed so the new life shows; any other status is only
		// logged.
		if (response.status == 200) {
			Debug.Log ("FreeLifeRequestCallback SUCCESS");
			Online.Instance.Send(MessageFactory.CreateGetPlayerStatsMessage());
		}
		else {
			Debug.Log ("FreeLifeRequestCallback ERROR");
		}
	}
		
	private void SendPing() {
		Online.Instance.Send(MessageFactory.CreatePingMessage());
		// The check runs before the increment, so the fifth ping in a row without a Pong
		// disconnects. Afterwards the count goes past 4 and never equals it again, so the alert is
		// shown once.
		if(unansweredPings == 4) {
			Online.Instance.Disconnect();
			AlertViewController.Instance.Show(Localization.Instance.Localize("ConnectionLostMessage"), GoToMenu);
		}
		unansweredPings++;
	}
		
	private void GoToMenu() {
		Application.LoadLevel("Menu");
	}
		
	private void UpdateRechargeTimer() {
		// The time is clamped at zero and rounded. Example: 125.4 seconds rounds to 125, which is
		// 60 or more, so the label shows 125/60 = 2 minutes; 59.6 rounds to 60 and shows 1 minute.
		float timer = Mathf.Max(0f, rechargeTimer - (Time.realtimeSinceStartup - rechargeTimerStartedAt));
		int timerInSeconds = (int) Mathf.Round (timer);
		if(timerInSeconds < 60) {
			rechargeTimerLabel.text = string.Format(Localization.Instance.Localize("ProfileRechargeInSeconds"), timerInSeconds);
		} else {
			rechargeTimerLabel.text = string.Format(Localization.Instance.Localize("ProfileRechargeInMinutes"), timerInSeconds/60);
		}
	}

	public void NoLifePanelCancel() {
		noLivesPanel.SetActive(false);
	}

	public void PurchaseDone() {
		// Stats are requested first, so the labels update behind the confirmation panel once the
		// reply arrives.
		Online.Instance.Send(MessageFactory.CreateGetPlayerStatsMessage());
		purchaseDonePanel.SetActive(true);
		purchaseDoneTitleLabel.text = Localization.Instance.Localize("PurchaseDoneTitle");
		purchaseDoneMessageLabel.text = Localization.Instance.Localize("PurchaseDone");
	}

	public void PurchaseRestoreDone() {
		Online.Instance.Send(MessageFactory.CreateGetPlayerStatsMessage());

		purchaseDonePanel.SetActive(true);
		purchaseDoneTitleLabel.text = Localization.Instance.Localize("PurchasesRestoredTitle");
		purchaseDoneMessageLabel.text = Localization.Instance.Localize("PurchasesRestored");
	}

	public void PurchaseDoneOkay() {
		purchaseDonePanel.SetActive(false);
	}
}
