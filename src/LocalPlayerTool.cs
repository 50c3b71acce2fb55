/*
 * Keeps the game's active player available to subclasses only while this component is enabled.
 */
using UnityEngine;
using IF;
using IF.Audio;
using UnityEngine.UI;

public class LocalPlayerTool : MonoBehaviour
{
	public GameViewController gameViewController;
	protected Player localPlayer;

	protected virtual void OnEnable()
	{
		// The player is fetched again on each enable, so gameViewController must be assigned
		// beforehand.
		localPlayer = gameViewController.Game.GetActivePlayer();
	}

    protected virtual void OnDisable()
    {
		localPlayer = null;
	}
}
