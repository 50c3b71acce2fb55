/*
 * Base for queued player actions. Init sets the id, origin and type, Run marks the action started,
 * and Execute marks it fully executed; subclasses call these before their own work. SaveState
 * returns the action's data as a Hashtable that subclasses extend.
 */
using UnityEngine;
using System.Collections;

public class PlayerAction : MonoBehaviour {

	protected int actionId;
	protected Player actionOrigin;
	protected PlayerActionType type;

	protected bool started = false;
	protected bool fullyExecuted = false;
	
	public int ActionId {
		get { 
			return this.actionId;
		}
	}

	public Player ActionOrigin {
		get { 
			return this.actionOrigin;
		}
	}

	public PlayerActionType ActionType {
		get { 
			return this.type;
		}
	}

	public bool Started {
		get { 
			return this.started;
		}
	}

	public bool FullyExecuted {
		get { 
			return this.fullyExecuted;
		}
	}

	public void Init(int actionId, Player actionOrigin, PlayerActionType type) {
		this.actionId = actionId;
		this.actionOrigin = actionOrigin;
		this.type = type;
	}

	public virtual void Run () {
		this.started = true;
	}

	protected virtual void Execute() {
		this.fullyExecuted = true;
	}

	public virtual Hashtable SaveState() {
		Hashtable actionData = new Hashtable();
		
		// Add generic action attributes
		actionData.Add("ActionId", actionId);
		actionData.Add("FromUserId", actionOrigin.PlayerId);
		actionData.Add("ActionType", type.ToString());
		
		return actionData;
	}
}
