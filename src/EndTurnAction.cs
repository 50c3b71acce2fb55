/*
 * Runs at once: Run marks it started, then Execute marks it done and ends the origin player's
 * turn.
 */
using UnityEngine;

public class EndTurnAction : PlayerAction {
	
	public void Init(int actionId, Player actionOrigin) {
		Init (actionId, actionOrigin, PlayerActionType.END_TURN_ACTION);
	}

	public override void Run () {
		base.Run ();
		Execute();
	}

	protected override void Execute () {
		base.Execute();
        actionOrigin.Game.EndTurn();
	}
}
