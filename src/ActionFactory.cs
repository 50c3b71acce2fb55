/*
 * Builds player actions and stamps each one with the next value of lastActionId, so actions from
 * one factory get ids 0, 1, 2 and so on. Fire actions come from a prefab; end-turn actions are new
 * bare game objects.
 */
using UnityEngine;
using System;

public class ActionFactory : MonoBehaviour {

	public int lastActionId = 0;
    public Transform fireActionPrefab;

    public static ActionFactory Instance {
        get {
            // Searches the scene on every access and yields null when no factory exists.
            return FindObjectOfType(typeof(ActionFactory)) as ActionFactory;
        }
    }

	public FireAction CreateFireAction(Player actionOrigin, Player target, int col, int row) {
        Transform instance = Instantiate(fireActionPrefab);

        FireAction action = instance.gameObject.GetComponent<FireAction>();
		action.Init(lastActionId, actionOrigin, target, col, row);
		++lastActionId;
		return action;
	}

	public EndTurnAction CreateEndTurnAction(Player actionOrigin) {
		GameObject go = new GameObject ("End Turn Action");
		EndTurnAction action = go.AddComponent<EndTurnAction> ();
		action.Init(lastActionId, actionOrigin);
		++lastActionId;
		return action;
	}
}
