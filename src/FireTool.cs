/*
 * Lets the local player pick a cell on the opponent's grid. A press inside the grid starts aiming,
 * and dragging moves the aim marker. Releasing on a hitable cell stores it and enables the Fire
 * button, whose Fire handler queues the shot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FireTool : LocalPlayerTool {
	public Button fireButton;

	bool aiming = false;
	int selectedCol = 0;
	int selectedRow = 0;
	
	void Update () {
		if (localPlayer.HasPendingActions()) {
			return;
		}
			
		Player opponent = gameViewController.Game.GetOpponent();

		// Get clicked cell
		Vector3 gridPoint = opponent.Grid.GetGridPointPointedByMouse();
		// Shifts by half a cell before truncating, e.g. x = 2.6 becomes 3.1 and col 3, while x =
		// -0.7 becomes -0.2 and, truncated toward zero, col 0.
		gridPoint += new Vector3(0.5f, 0, 0.5f);
		int col = (int)(gridPoint.x / 1.0f);
		int row = (int)(gridPoint.z / 1.0f);
		
		// Detect mouse down
		if(Input.GetMouseButtonDown(0) && !IsPointerOverUI()) {
			fireButton.interactable = false;
			opponent.Grid.Unaim();
			if (opponent.Grid.IsInBounds(col, row)) {
				aiming = true;
			}
		}

		// Detect mouse up
		if(aiming) {
			// While aiming, the cell is clamped to 0..9, so dragging off the grid aims at the
			// nearest edge cell.
			col = Mathf.Max(0, Mathf.Min(9, col));
			row = Mathf.Max(0, Mathf.Min(9, row));
			bool hitable = opponent.Grid.IsHitable(col, row);
			if (hitable) {
				opponent.Grid.Aim(col, row);
			}
			else {
				opponent.Grid.Unaim();
			}
			if(Input.GetMouseButtonUp(0)) {
				aiming = false;
				if (hitable) {
					selectedCol = col;
					selectedRow = row;
					fireButton.interactable = true;
				}
			}
		}
	} 

	protected override void OnEnable() {
		base.OnEnable();
		fireButton.interactable = false;
	}

	public void Fire () {
		Player opponent = gameViewController.Game.GetOpponent();
		opponent.Grid.Unaim();

		// Disable fire button until it's our turn again
		fireButton.interactable = false;

		// Create the fire action
		FireAction action = ActionFactory.Instance.CreateFireAction(localPlayer, opponent, selectedCol, selectedRow);

		// Add action to the queue
		localPlayer.AddActionToQueue(action);

		// Send message if playing remote game
		if (gameViewController.OnlineGame) {
			Online.Instance.Send(MessageFactory.CreateGameMessage(gameViewController.MatchId, Online.Instance.userId, action));
		}
	}

	bool IsPointerOverUI() {
		// Checks both the mouse pointer (-1) and the first touch (0).
		return EventSystem.current.IsPointerOverGameObject(-1) || EventSystem.current.IsPointerOverGameObject(0);
	}
}
