/*
 * Drives a computer opponent. Each frame on its own turn, after a wait, it queues a fire action or
 * an end-turn action by the player's phase, and sends each one to the match when online. Targeting
 * builds a 10x10 weight map of the opponent's grid: misses and sunk boats exclude cells, and hits
 * on live boats are marked. Every placement of each live boat that avoids excluded cells then adds
 * weight to its free cells. The shot is picked at random among the heaviest cells, and ending a
 * turn sets the delay the next turn waits out.
 */
using UnityEngine;
using System.Collections.Generic;

public class CPUPlayerController : MonoBehaviour {

	private Player player;
	private Game game;
	private GameViewController gameViewController;
    private bool humanize;

	/// <summary>
	/// Seconds to wait before acting; it only counts down on this player's turn, so the value set
	/// when ending a turn delays the next turn.
	/// </summary>
	private float waitTime = 1.0f;

	/// <summary>
	/// Indexed [col, row] and rebuilt from scratch by ComputeWeights before each shot.
	/// </summary>
	private int[,] weights = new int[10, 10];

	// Update is called once per frame
	void Update () {
		if (this.game.GetActivePlayer() != this.player || this.game.IsFinished()) {
			return;
		}

		if (this.waitTime > 0.0f) {
			this.waitTime -= Time.deltaTime;
			// On the frame the wait runs out, the method falls through and acts at once.
			if (this.waitTime <= 0.0f) {
				this.waitTime = 0.0f;
			}
			else {
				return;
			}
		}

		// Nothing is queued while an earlier action is still pending, so an action is not queued
		// twice.
		if (!this.player.HasPendingActions()) {
			if (this.player.PlayerPhase == PlayerPhase.FIRE) {
				this.QueueFireAction();
			}
			else if (this.player.PlayerPhase == PlayerPhase.END_TURN) {
				this.QueueEndTurnAction();
			}
		}
	}

    public Player Player {
        set {
            this.player = value;
        }
    }

    public Game Game {
        set {
            this.game = value;
        }
    }

	public GameViewController GameViewController {
		set {
			this.gameViewController = value;
		}
	}

    public bool Humanize {
        set {
            this.humanize = value;
        }
    }

	void PrintWeights() {
		string debugMessage = "[";
		for (int c = 0; c < 10; ++c) {
			debugMessage += "[";
			for (int r = 0; r < 10; ++r) {
				debugMessage += this.weights[c, r] + ",";
			}
			debugMessage += "]\n";
		}
		debugMessage += "]";
		Debug.Log (debugMessage);
	}

	void QueueFireAction() {
		this.ComputeWeights();

		int currentMax = 0;
        List<Vector2> optimalFireLocations = new List<Vector2>();
        // With humanize, cells within 15% of the best weight are candidates, e.g. a best of 100
        // keeps every cell of 85 or more; otherwise only ties with the best are kept.
        float acceptedError = this.humanize ? 0.15f : 0.0f;

		for (int c = 0; c < 10; ++c) {
			for (int r = 0; r < 10; ++r) {
				if (this.weights[c, r] > currentMax) {
					currentMax = this.weights[c, r];
					optimalFireLocations.Add(new Vector2(c, r));
                }
                else if(this.weights[c, r] >= currentMax * (1.0f - acceptedError)) {
                    optimalFireLocations.Add(new Vector2(c, r));
                }
			}
		}

        // Remove all positions with less weight than currentMax * (1.0 - acceptedError);
        optimalFireLocations.RemoveAll((Vector2 item) => {
            return this.weights[Mathf.RoundToInt(item.x), Mathf.RoundToInt(item.y)] < currentMax * (1.0f - acceptedError);
        });

        // Pick one of the positions randomly
        Vector2 selectedPosition = optimalFireLocations[Random.Range(0, optimalFireLocations.Count)];

        // Create the fire action
        FireAction fireAction = ActionFactory.Instance.CreateFireAction(this.player, this.game.GetOpponent(), Mathf.RoundToInt(selectedPosition.x), Mathf.RoundToInt(selectedPosition.y));
        
        // Add action to the queue
        this.player.AddActionToQueue(fireAction);
        
        // Send message if playing remote game
        if (this.gameViewController.OnlineGame) {
            Online.Instance.Send(MessageFactory.CreateGameMessage(this.gameViewController.MatchId, Online.Instance.userId, fireAction));
        }
	}

	private void ComputeWeights() {
		Player opponent = this.game.GetOpponent();
        List<int> boatsAlive = opponent.Grid.GetBoatsAlive ();

		// Reset all weights
		for (int c = 0; c < 10; ++c) {
			for (int r = 0; r < 10; ++r) {
				weights[c, r] = 0;
			}
		}

		// Process all shots
		for (int c = 0; c < 10; ++c) {
			for (int r = 0; r < 10; ++r) {
                if (opponent.Grid.IsShot(c, r)) {
                    int boatType = opponent.Grid.GetBoatType (c, r);
                    // A negative boat type marks a shot cell with no boat, so it is treated as a
                    // miss.
                    if (boatType >= 0) {
                        if (boatsAlive.Contains (boatType)) {
                            weights [c, r] = (int)AICellState.HIT;
                        } else {
                            // Adjust surrounding cells
                            for (int cc = c - 1; cc <= c + 1; ++cc) {
                                for (int cr = r - 1; cr <= r + 1; ++cr) {
                                    if (opponent.Grid.IsInBounds (cc, cr)) {
                                        weights [cc, cr] = (int)AICellState.IGNORE;
                                    }
                                }
                            }
                        }
                    } else {
                        weights [c, r] = (int)AICellState.IGNORE;
                    }
                }
			}
		}

		// Compute random shots
		int[] boatLengths = { 2, 3, 3, 4, 5 };
		for (int c = 0; c < 10; ++c) {
			for (int r = 0; r < 10; ++r) {
                foreach (int boatType in boatsAlive) {
                    int boatLength = boatLengths [boatType];
                    // Each cell is tried as the start of a placement running toward higher col and
                    // toward higher row.
                    ComputeWeightsForCell (c, r, boatLength, 1, 0, weights);
                    ComputeWeightsForCell (c, r, boatLength, 0, 1, weights);
                }
			}
		}
	}

    private void ComputeWeightsForCell(int initCol, int initRow, int boatLength, int stepX, int stepY, int[,] weights) {
		Player p = this.game.GetOpponent();

        // Score added to each free cell of this placement; it is multiplied by 10 for each hit
        // cell covered, e.g. one hit gives 50 and two give 500, so placements that extend known
        // hits dominate.
        int canHit = 5;

		// Check if we can with this boat, at these coords, hit an unexplored cell
		for (int c = 0; c < boatLength; ++c) {
			int cc = initCol + c * stepX;
			int cr = initRow + c * stepY;
			// A placement that leaves the grid or touches an excluded cell adds nothing.
			if (!p.Grid.IsInBounds(cc, cr)) {
                return;
            }
            if (weights [cc, cr] == (int)AICellState.IGNORE) {
                return;
            }
            if (weights[cc, cr] == (int)AICellState.HIT) {
                canHit *= 10;
			}
		}

		// All cells are valid, increase their weights
		for (int c = 0; c < boatLength; ++c) {
			int cc = initCol + c * stepX;
			int cr = initRow + c * stepY;

            int weight = 1;

			// If it is a shot, too bad, we can't count on those
            if (weights[cc, cr] != (int)AICellState.HIT) {
				weights[cc, cr] += canHit * weight;
			}
		}
	}

	private void QueueEndTurnAction() {
		// Create the end turn action
        EndTurnAction endTurnAction = ActionFactory.Instance.CreateEndTurnAction (this.player);
        
        // Add action to the queue
        this.player.AddActionToQueue(endTurnAction);
        
        // Send message if playing remote game
        if (this.gameViewController.OnlineGame) {
            Online.Instance.Send(MessageFactory.CreateGameMessage(this.gameViewController.MatchId, Online.Instance.userId, endTurnAction));
        }

        // Humanize AI -> random thinking time
        if (humanize) {
            if (Random.Range(0, 10) == 0) {
                this.waitTime = 6.0f;       // Player is taking too long!
            }
            else {
                this.waitTime = RandomNormal.NormalDeviationRandom(2.0f, 1.0f);
                if (this.waitTime < 0.0f) {
                    this.waitTime = 0.0f;
                }
            }
        }
        else {
            this.waitTime = 1.0f;
        }
	}
}
