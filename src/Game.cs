/*
 * Holds a two-player match: which player's turn it is, the phase each one is in and whether
 * someone has lost. The constructor links both players back to the game and gives the first one
 * the FIRE phase. EndTurn swaps the phases and the active index. BuildState makes the hashtable
 * that GameViewController reads to create the players.
 */
using UnityEngine;
using System.Collections;

public class Game {

	private Player[] players;
	/// <summary>
	/// Index 0 or 1 into players; the opponent is always the other index.
	/// </summary>
	private int activePlayer;

	// The first player starts
	public Game(Player a, Player b) {
		players = new Player[] { a, b };
		a.Game = this;
		b.Game = this;
		activePlayer = 0;
		a.PlayerPhase = PlayerPhase.FIRE;
		b.PlayerPhase = PlayerPhase.NONE;
	}

	public Player[] Players {
		get {
			return players;
		}
	}

	public Player GetActivePlayer() {
		return players[activePlayer];
	}

	public Player GetOpponent() {
		// 1 - activePlayer maps 0 to 1 and 1 to 0.
		return players[1 - activePlayer];
	}

	public void EndTurn() {
		GetActivePlayer().PlayerPhase = PlayerPhase.NONE;
		// The phases are cleared and set around the swap, so exactly one player is in FIRE after
		// each call.
		activePlayer = 1 - activePlayer;
		GetActivePlayer().PlayerPhase = PlayerPhase.FIRE;
	}

	public bool IsFinished() {
		return players[0].HasLost || players[1].HasLost;
	}

	// The player who has not lost; null while the game goes on
	public Player GetWinner() {
		if (!IsFinished()) {
			return null;
		}
		// If player 0 has lost, player 1 wins; otherwise player 0 does.
		return players[0].HasLost ? players[1] : players[0];
	}

	// The state Data.game carries: {"Players": [{"PlayerId", "Name", "Type", "Grid"}, ...]}, the first player starts
	public static Hashtable BuildState(Hashtable layoutA, string nameA, PlayerType typeA, Hashtable layoutB, string nameB, PlayerType typeB) {
		ArrayList players = new ArrayList();
		players.Add(BuildPlayerState(0, nameA, typeA, layoutA));
		players.Add(BuildPlayerState(1, nameB, typeB, layoutB));

		Hashtable state = new Hashtable();
		state.Add("Players", players);
		return state;
	}

	/// <summary>
	/// The ids here are 0 and 1, by seat.
	/// </summary>
	private static Hashtable BuildPlayerState(long playerId, string name, PlayerType type, Hashtable layout) {
		Hashtable playerState = new Hashtable();
		playerState.Add("PlayerId", playerId);
		playerState.Add("Name", name);
		playerState.Add("Type", type.ToString());
		playerState.Add("Grid", layout);
		return playerState;
	}
}
