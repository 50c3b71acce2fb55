/*
 * Runs a match scene. Start turns the game state from Data into two players on their grids, plus a
 * CPU controller for each CPU player. Every frame it updates the players, handles one websocket
 * message and the ping timer in online games, then switches the fire and end-turn tools on or off
 * and refreshes the labels. Messages from the opponent are rebuilt as actions through
 * ActionFactory and queued on the sending player. A run of unanswered pings ends the connection
 * with an alert that leads back to the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class GameViewController : MonoBehaviour {

	public Grid playerAGrid;
	public Grid playerBGrid;
	public FireTool fireTool;
	public EndTurnTool endTurnTool;
	public Text turnLabel;
	public GameObject gameOverPanel;
	public Text winnerLabel;

	private Game game;

	/// <summary>
	/// Reset to 0 by a Pong and raised by each ping sent.
	/// </summary>
	private int unansweredPings = 0;
	private float pingTimer = Online.PING_TIME;

	public Game Game {
		get {
			return game;
		}
	}

	public bool OnlineGame {
		get {
			return Data.Instance.online;
		}
	}

	public string MatchId {
		get {
			return Data.Instance.matchId;
		}
	}

	void Start () {
		// Data.game: {"Players": [{"PlayerId", "Name", "Type", "Grid"}, ...]}, the first player starts
		ArrayList playerStates = (ArrayList)Data.Instance.game["Players"];
		// The second player's grid shows pirate boats and the first player's shows classic ones.
		Player playerA = CreatePlayer((Hashtable)playerStates[0], playerAGrid, false);
		Player playerB = CreatePlayer((Hashtable)playerStates[1], playerBGrid, true);
		game = new Game(playerA, playerB);

		foreach (Player player in game.Players) {
			if (player.Type == PlayerType.CPU) {
				CPUPlayerController cpu = new GameObject("CPU Player").AddComponent<CPUPlayerController>();
				cpu.Player = player;
				cpu.Game = game;
				cpu.GameViewController = this;
				// CPU moves are humanized only in online games.
				cpu.Humanize = OnlineGame;
			}
		}

		gameOverPanel.SetActive(false);
	}

	private Player CreatePlayer(Hashtable playerState, Grid grid, bool pirateBoats) {
		// Numbers may be double after JSON
		long playerId = Convert.ToInt64(playerState["PlayerId"]);
		PlayerType type = (PlayerType)Enum.Parse(typeof(PlayerType), playerState["Type"].ToString());
		grid.pirateBoats = pirateBoats;
		grid.LoadState((Hashtable)playerState["Grid"]);
		return new Player(playerId, playerState["Name"].ToString(), type, grid);
	}

	void Update () {
		foreach (Player player in game.Players) {
			player.Update();
		}

		if (OnlineGame) {
			string message = Online.Instance.GetMessage();
			if (message != null) {
				OnWebsocketMessageReceived(message);
			}
			// Counts down with frame time and sends a ping each time it reaches zero, then starts
			// over at PING_TIME.
			pingTimer -= Time.deltaTime;
			if (pingTimer <= 0f) {
				SendPing();
				pingTimer = Online.PING_TIME;
			}
		}

		// Tools are updated after the players, so a phase change made in this frame is seen at
		// once.
		UpdateTools();
		UpdateUI();
	}

	// Tools only for a local human whose turn it is; enabling a tool reads the active player (and the end turn tool queues the end of turn)
	private void UpdateTools() {
		Player player = game.GetActivePlayer();
		bool localTurn = !game.IsFinished() && IsLocalHuman(player);
		// The fire tool is on only in a local human's FIRE phase, and the end-turn tool only in
		// their END_TURN phase; both are off once the game is finished.
		SetEnabled(fireTool, localTurn && player.PlayerPhase == PlayerPhase.FIRE);
		SetEnabled(endTurnTool, localTurn && player.PlayerPhase == PlayerPhase.END_TURN);
	}

	private void SetEnabled(Behaviour tool, bool value) {
		// Writes only when the value changes, so a tool already on is not enabled again each
		// frame.
		if (tool.enabled != value) {
			tool.enabled = value;
		}
	}

	// Offline every human plays on this device; online only the signed-in user
	private bool IsLocalHuman(Player player) {
		// Example: online, a HUMAN player whose id differs from the signed-in userId is remote, so
		// no tools are enabled on its turn.
		return player.Type == PlayerType.HUMAN && (!OnlineGame || player.PlayerId == Online.Instance.userId);
	}

	private void UpdateUI() {
		turnLabel.text = string.Format(Localization.Instance.Localize("TurnOf"), game.GetActivePlayer().Name);

		// The panel's activeSelf stops the winner text from being set again on later frames.
		if (game.IsFinished() && !gameOverPanel.activeSelf) {
			gameOverPanel.SetActive(true);
			winnerLabel.text = string.Format(Localization.Instance.Localize("Winner"), game.GetWinner().Name);
		}
	}

	private void OnWebsocketMessageReceived(string message) {
		Hashtable jsonObj = MiniJsonExtensions.hashtableFromJson(message);
		// Only Ping, Pong and GameMessage are handled; other commands are dropped.
		string command = jsonObj["Command"].ToString();

		if (command.Equals("Ping")) {
			Online.Instance.Send(MessageFactory.CreatePongMessage());
		}
		else if (command.Equals("Pong")) {
			unansweredPings = 0;
		}
		else if (command.Equals("GameMessage")) {
			HandleGameMessage(jsonObj);
		}
	}

	// The opponent's action, made again here and queued on the player who sent it
	private void HandleGameMessage(Hashtable message) {
		Player sender = GetPlayer(Convert.ToInt64(message["SenderId"]));
		Hashtable actionData = (Hashtable)message["ActionData"];
		// A message from an unknown sender or without ActionData is ignored.
		if (sender == null || actionData == null) {
			return;
		}

		PlayerActionType actionType = (PlayerActionType)Enum.Parse(typeof(PlayerActionType), actionData["ActionType"].ToString());
		PlayerAction action;
		// Any action type other than FIRE_ACTION is rebuilt as an end of turn.
		if (actionType == PlayerActionType.FIRE_ACTION) {
			Player target = GetPlayer(Convert.ToInt64(actionData["Target"]));
			action = ActionFactory.Instance.CreateFireAction(sender, target, Convert.ToInt32(actionData["Col"]), Convert.ToInt32(actionData["Row"]));
		} else {
			action = ActionFactory.Instance.CreateEndTurnAction(sender);
		}
		sender.AddActionToQueue(action);
	}

	private Player GetPlayer(long playerId) {
		foreach (Player player in game.Players) {
			if (player.PlayerId == playerId) {
				return player;
			}
		}
		return null;
	}

	public void Quit() {
		if (OnlineGame) {
			Application.LoadLevel("Profile");
		} else {
			Application.LoadLevel("Menu");
		}
	}

	private void SendPing() {
		Online.Instance.Send(MessageFactory.CreatePingMessage());
		Debug.Log("unansweredPings=" + unansweredPings);
		// Pongs reset the count to 0. After four pings with no answer the count is 4, so the fifth
		// ping disconnects; the count then goes past 4 and this branch is not taken again.
		if (unansweredPings == 4) {
			Online.Instance.Disconnect();
			AlertViewController.Instance.Show(Localization.Instance.Localize("ConnectionLostMessage"), GoToMenu);
		}
		unansweredPings++;
	}

	private void GoToMenu() {
		Application.LoadLevel("Menu");
	}
}
