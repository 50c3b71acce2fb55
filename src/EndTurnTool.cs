/*
 * Enabling this tool ends the local player's turn: every enable queues a new end-turn action and,
 * in online games, sends it to the match.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndTurnTool : LocalPlayerTool {

	protected override void OnEnable() {
		base.OnEnable();

		EndTurnAction action = ActionFactory.Instance.CreateEndTurnAction (localPlayer);
		localPlayer.AddActionToQueue(action);

		// Send message if playing remote game
		if (gameViewController.OnlineGame) {
			Online.Instance.Send(MessageFactory.CreateGameMessage(gameViewController.MatchId, Online.Instance.userId, action));
		}
	}
}
