/*
 * Holds a player's identity, grid and loss state, and runs queued PlayerAction components strictly
 * one after another: Update starts only the head action and dequeues it once it reports itself
 * fully executed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player {

	private Queue<PlayerAction> actionQueue = new Queue<PlayerAction>();

	public Player(long playerId, string name, PlayerType type, Grid grid) {
		PlayerId = playerId;
		Name = name;
		Type = type;
		Grid = grid;
	}

	public long PlayerId { get; private set; }
	public string Name { get; private set; }
	public PlayerType Type { get; private set; }
	public Grid Grid { get; private set; }
	public Game Game { get; set; }
	public PlayerPhase PlayerPhase { get; set; }
	public bool HasLost { get; private set; }
	public LostReason LostReason { get; private set; }

	public void AddActionToQueue(PlayerAction action) {
		actionQueue.Enqueue(action);
	}

	public bool HasPendingActions() {
		return actionQueue.Count > 0;
	}

	/// <summary>
	/// Calling this again overwrites the reason, and nothing here ever sets HasLost back to false.
	/// </summary>
	public void SetLost(LostReason reason) {
		HasLost = true;
		LostReason = reason;
	}

	// Called each frame: runs the head action once, drops it once fully executed
	public void Update() {
		if (actionQueue.Count == 0) {
			return;
		}
		PlayerAction action = actionQueue.Peek();
		// Started stops Run from being called again on later frames while a long action is still
		// in progress.
		if (!action.Started) {
			action.Run();
		}
		if (action.FullyExecuted) {
			actionQueue.Dequeue();
			// The next action is started on the following Update call, not in this one.
			UnityEngine.Object.Destroy(action.gameObject);
		}
	}
}
