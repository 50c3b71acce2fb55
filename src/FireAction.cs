using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FireAction : PlayerAction {
	
	private Player target;
	private int col;
	private int row;

    public AudioClip cannonExplosionClip;
    public AudioClip waterSplashClip;
    public AudioClip boatExplosionClip;
    public AudioClip boatDestroyedClip;

	public void Init(int actionId, Player actionOrigin, Player target, int col, int row) {
		Init (actionId, actionOrigin, PlayerActionType.FIRE_ACTION);
		this.target = target;
		this.col = col;
		this.row = row;
	}

	/// <summary>
	/// Run only starts the animation. Execute, which marks the action fully executed, follows about
	/// 2.4 or 5.4 seconds later.
	/// </summary>
	public override void Run () {
		base.Run ();
		StartCoroutine(Animate());
	}

	/// <summary>
	/// Moves the shooter to END_TURN and, if the target has no boats left, marks it lost.
	/// </summary>
	protected override void Execute () {
		base.Execute();
		
		// change state to end of turn
		actionOrigin.PlayerPhase = PlayerPhase.END_TURN;

		// if no boats are left, we have a winner
		if (target.Grid.AllBoatsDestroyed()) {
			target.SetLost(LostReason.LOST_REASON_KILLED);
		}
	}

	IEnumerator Animate() {
		// Make a random boat shoot
		actionOrigin.Grid.MakeRandomBoatShoot();

        // Play cannon explosion sound
        SoundManager.Instance.PlaySound(cannonExplosionClip);

		// Wait a bit before showing hit/miss effect
		yield return new WaitForSeconds(0.4f);

		// Check if it's a hit or miss
		bool destroyedBoat = target.Grid.Hit(col, row);

        // Play sound
        if (target.Grid.IsBoat(col, row)) {
            // Hit is called first, so its result decides between the destroyed and the hit clip.
            // IsBoat decides boat or water.
            if (destroyedBoat) {
                SoundManager.Instance.PlaySound(boatDestroyedClip);
            }
            else {
                SoundManager.Instance.PlaySound(boatExplosionClip);
            }
        }
        else {
            SoundManager.Instance.PlaySound(waterSplashClip);
        }

		// Show effect for a while
		yield return new WaitForSeconds(destroyedBoat ? 5 : 2);

		// Ok, it's safe to execute the action
		Execute();
	}

	/// <summary>
	/// Hashtable.Add throws on a duplicate key, so these names must not clash with the base keys.
	/// </summary>
	public override Hashtable SaveState() {
		Hashtable actionData = base.SaveState();

		// Add special attributes of this action
		actionData.Add("Col", col);
		actionData.Add("Row", row);
		actionData.Add("Target", target.PlayerId);
		
		return actionData;
	}
}
