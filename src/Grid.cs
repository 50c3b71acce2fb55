/*
 * Keeps a 10×10 board for one player as CellState values and the boat objects placed on it.
 * LoadState builds the boats from a hashtable of boats and shots, and ApplyBoatsToGrid writes
 * their cells into gridState. Hit, GetBoatsAlive and the IsShot family read those cells, where a
 * shot cell is stored as its plain state plus SHOT. The layout checks measure how far apart boats
 * are, and the static RandomGrid and DefaultGrid build layouts in the same hashtable shape that
 * SaveState writes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class Grid : MonoBehaviour {

	private const int SIZE = 10;
	/// <summary>
	/// Adding SHOT keeps the cell's content while marking it shot, and % SHOT gives the plain state
	/// back.
	/// </summary>
	private const int SHOT = 11;	// a shot cell is its plain state plus 11
	private static readonly int[] boatLengths = { 2, 3, 3, 4, 5 };

	/// <summary>
	/// Five entries, one per type 0..4; LoadState instantiates boatPrefabs[Type] for each boat.
	/// </summary>
	public Transform[] boatPrefabs;	// index = boat type
	public GameObject aimMarker;
	public bool pirateBoats;

	/// <summary>
	/// Indexed [col, row]; LoadState replaces the whole array.
	/// </summary>
	private CellState[,] gridState = new CellState[SIZE, SIZE];
	private List<Boat> boats = new List<Boat>();
	private Boat lastShootingBoat;

	public CellState[,] GridState {
		get {
			return gridState;
		}
	}

	public bool IsInBounds(int col, int row) {
		return col >= 0 && col < SIZE && row >= 0 && row < SIZE;
	}

	public bool IsShot(int col, int row) {
		// Plain states are below SHOT and shot states are at SHOT or above.
		return (int)gridState[col, row] >= SHOT;
	}

	public bool IsHitable(int col, int row) {
		return IsInBounds(col, row) && !IsShot(col, row);
	}

	public bool IsBoat(int col, int row) {
		return GetBoatType(col, row) >= 0;
	}

	public int GetBoatType(int col, int row) {
		// A shot cell is reduced to its plain state first, so a shot boat cell still reports its
		// boat type.
		int state = (int)gridState[col, row] % SHOT;
		if (state == (int)CellState.WATER) {
			return -1;
		}
		// Head cells are counted from BOAT_HEAD_1 and body cells from BOAT_BODY_1; for example,
		// BOAT_BODY_1 + 3, shot or not, gives type 3.
		return state <= (int)CellState.BOAT_HEAD_5 ? state - (int)CellState.BOAT_HEAD_1 : state - (int)CellState.BOAT_BODY_1;
	}

	// Marks the cell as shot; true when this shot sinks a boat
	public bool Hit(int col, int row) {
		// An off-grid or already shot cell changes nothing and returns false, so the same cell
		// can't sink a boat twice.
		if (!IsHitable(col, row)) {
			return false;
		}
		gridState[col, row] = (CellState)((int)gridState[col, row] + SHOT);

		int type = GetBoatType(col, row);
		// Water, or a boat that still has an unshot cell, gives false. The last unshot cell of a
		// type gives true.
		if (type < 0 || GetBoatsAlive().Contains(type)) {
			return false;
		}
		foreach (Boat boat in boats) {
			if (boat.type == type) {
				boat.destroyed = true;
			}
		}
		return true;
	}

	// Types of the boats that still have a cell not shot
	public List<int> GetBoatsAlive() {
		List<int> alive = new List<int>();
		for (int c = 0; c < SIZE; ++c) {
			for (int r = 0; r < SIZE; ++r) {
				int type = GetBoatType(c, r);
				if (type >= 0 && !IsShot(c, r) && !alive.Contains(type)) {
					alive.Add(type);
				}
			}
		}
		alive.Sort();
		return alive;
	}

	public bool AllBoatsDestroyed() {
		return GetBoatsAlive().Count == 0;
	}

	public void MakeRandomBoatShoot() {
		if (lastShootingBoat != null) {
			lastShootingBoat.CleanCanonExplosions();
			lastShootingBoat = null;
		}

		// Destroyed boats don't shoot; with none afloat, nothing shoots and lastShootingBoat stays
		// null.
		List<Boat> afloat = boats.FindAll((Boat boat) => !boat.destroyed);
		if (afloat.Count > 0) {
			// Random.Range with int bounds excludes the upper one, so any afloat boat can be
			// picked.
			lastShootingBoat = afloat[Random.Range(0, afloat.Count)];
			lastShootingBoat.Shoot();
		}
	}

	public void Aim(int col, int row) {
		aimMarker.SetActive(true);
		// Cell (col, row) sits at local (col, 0, row), the same mapping GetGridPointPointedByMouse
		// inverts.
		aimMarker.transform.position = transform.TransformPoint(new Vector3(col * 1f, 0f, row * 1f));
	}

	public void Unaim() {
		aimMarker.SetActive(false);
	}

	// Point under the mouse on the grid's plane, in grid coordinates: cell (c, r) is centred at (c, 0, r)
	public Vector3 GetGridPointPointedByMouse() {
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		Plane plane = new Plane(Vector3.up, transform.position);
		float distance;
		// distance is how far along the mouse ray the grid's horizontal plane lies.
		plane.Raycast(ray, out distance);
		return transform.InverseTransformPoint(ray.GetPoint(distance));
	}

	public Hashtable SaveState() {
		Hashtable state = new Hashtable();

		ArrayList boatList = new ArrayList();
		foreach (Boat boat in boats) {
			boatList.Add(BoatState(boat.type, boat.col, boat.row, boat.rotation));
		}
		state.Add("Boats", boatList);

		ArrayList shots = new ArrayList();
		for (int c = 0; c < SIZE; ++c) {
			for (int r = 0; r < SIZE; ++r) {
				if (IsShot(c, r)) {
					Hashtable shot = new Hashtable();
					shot.Add("Col", c);
					shot.Add("Row", r);
					shots.Add(shot);
				}
			}
		}
		// The Shots key is left out when nothing is shot; LoadState accepts a state without it.
		if (shots.Count > 0) {
			state.Add("Shots", shots);
		}

		return state;
	}

	// Numbers may come back from JSON as double
	public void LoadState(Hashtable state) {
		// The old boats are destroyed and all shot marks dropped before the saved ones are
		// applied.
		RemoveBoats();
		gridState = new CellState[SIZE, SIZE];

		foreach (Hashtable boatState in (ArrayList)state["Boats"]) {
			// The Type value selects both the prefab and, through boatPrefabs' order, the boat's
			// length.
			Transform boatTransform = Instantiate(boatPrefabs[Convert.ToInt32(boatState["Type"])]);
			boatTransform.parent = transform;
			Boat boat = boatTransform.GetComponent<Boat>();
			boat.col = Convert.ToInt32(boatState["Col"]);
			boat.row = Convert.ToInt32(boatState["Row"]);
			boat.rotation = Convert.ToInt32(boatState["Rotation"]);
			boat.destroyed = false;
			if (pirateBoats) {
				boat.PirateLook();
			} else {
				boat.ClassicLook();
			}
			boat.UpdateTransform();
			boats.Add(boat);
		}
		// Boat cells are written before the shots, so a shot on a boat cell becomes a shot boat
		// state.
		ApplyBoatsToGrid();

		ArrayList shots = state["Shots"] as ArrayList;
		if (shots != null) {
			foreach (Hashtable shot in shots) {
				int col = Convert.ToInt32(shot["Col"]);
				int row = Convert.ToInt32(shot["Row"]);
				// Off-grid or repeated shots are skipped.
				if (IsHitable(col, row)) {
					gridState[col, row] = (CellState)((int)gridState[col, row] + SHOT);
				}
			}
		}

		// Boats already sunk lie at the bottom
		List<int> alive = GetBoatsAlive();
		foreach (Boat boat in boats) {
			if (!alive.Contains(boat.type)) {
				boat.destroyed = true;
				boat.UpdateTransform();
			}
		}
	}

	public void RemoveBoats() {
		foreach (Boat boat in boats) {
			Destroy(boat.gameObject);
		}
		boats.Clear();
		lastShootingBoat = null;
	}

	// Writes the boats into the grid state, keeping the shots
	public void ApplyBoatsToGrid() {
		for (int c = 0; c < SIZE; ++c) {
			for (int r = 0; r < SIZE; ++r) {
				// Clears the boats from every cell but keeps whether it was shot.
				gridState[c, r] = IsShot(c, r) ? CellState.WATER_SHOT : CellState.WATER;
			}
		}
		foreach (Boat boat in boats) {
			for (int i = 0; i < boat.length; ++i) {
				int col = CellCol(boat.col, boat.rotation, i);
				int row = CellRow(boat.row, boat.rotation, i);
				if (IsInBounds(col, row)) {
					int state = i == 0 ? (int)CellState.BOAT_HEAD_1 + boat.type : (int)CellState.BOAT_BODY_1 + boat.type;
					// Example: a type-2 boat at (4, 1) with rotation 90 puts its head, BOAT_HEAD_1
					// + 2, at (4, 1) and bodies at (5, 1) and (6, 1); a shot cell gets SHOT added.
					// Cells off the grid are skipped.
					gridState[col, row] = (CellState)(IsShot(col, row) ? state + SHOT : state);
				}
			}
		}
	}

	public bool BoatOverlapsWithOtherBoats(Boat boat, int col, int row, int rotation) {
		foreach (Boat other in boats) {
			// Only overlap (distance 0) counts here; BoatIsValid also refuses touching boats.
			if (other != boat && Distance(boat.length, col, row, rotation, other.length, other.col, other.row, other.rotation) == 0) {
				return true;
			}
		}
		return false;
	}

	public void ShowInvalidBoats() {
		foreach (Boat boat in boats) {
			// Each boat is tinted on its own check, so both boats of a touching pair show as
			// invalid.
			if (BoatIsValid(boat)) {
				boat.ResetTint();
			} else {
				boat.SetInvalidTint();
			}
		}
	}

	public bool BoatLayoutIsValid() {
		foreach (Boat boat in boats) {
			if (!BoatIsValid(boat)) {
				return false;
			}
		}
		return true;
	}

	public static Hashtable DefaultGrid() {
		ArrayList boatList = new ArrayList();
		for (int type = 0; type < boatLengths.Length; ++type) {
			// Head at column type*2 and row 0, running along +row; columns 0, 2, 4, 6 and 8 are
			// two apart, so the boats don't touch.
			boatList.Add(BoatState(type, type * 2, 0, 0));
		}
		Hashtable state = new Hashtable();
		state.Add("Boats", boatList);
		return state;
	}

	public static Hashtable RandomGrid() {
		// Longest boats first, so the shorter ones always find room
		int[,] placed = new int[boatLengths.Length, 3];
		// From type 4 (length 5) down to type 0 (length 2); each try is checked only against the
		// boats already placed.
		for (int type = boatLengths.Length - 1; type >= 0; --type) {
			bool fits;
			do {
				placed[type, 0] = Random.Range(0, SIZE);
				placed[type, 1] = Random.Range(0, SIZE);
				// Rotation is 0, 90, 180 or 270.
				placed[type, 2] = Random.Range(0, 4) * 90;
				fits = IsInside(boatLengths[type], placed[type, 0], placed[type, 1], placed[type, 2]);
				for (int other = type + 1; other < boatLengths.Length && fits; ++other) {
					// Needs a distance above 1, so the boats neither overlap nor touch, not even
					// at a corner.
					fits = Distance(boatLengths[type], placed[type, 0], placed[type, 1], placed[type, 2], boatLengths[other], placed[other, 0], placed[other, 1], placed[other, 2]) > 1;
				}
			} while (!fits);
		}

		ArrayList boatList = new ArrayList();
		for (int type = 0; type < boatLengths.Length; ++type) {
			boatList.Add(BoatState(type, placed[type, 0], placed[type, 1], placed[type, 2]));
		}
		Hashtable state = new Hashtable();
		state.Add("Boats", boatList);
		return state;
	}

	// Inside the grid and neither overlapping nor touching (even at a corner) another boat
	private bool BoatIsValid(Boat boat) {
		if (!IsInside(boat.length, boat.col, boat.row, boat.rotation)) {
			return false;
		}
		foreach (Boat other in boats) {
			if (other != boat && Distance(boat.length, boat.col, boat.row, boat.rotation, other.length, other.col, other.row, other.rotation) <= 1) {
				return false;
			}
		}
		return true;
	}

	private static Hashtable BoatState(int type, int col, int row, int rotation) {
		Hashtable boatState = new Hashtable();
		boatState.Add("Type", type);
		boatState.Add("Col", col);
		boatState.Add("Row", row);
		boatState.Add("Rotation", rotation);
		return boatState;
	}

	// Cell i of a boat whose head is at (col, row): along +row at 0, +col at 90, -row at 180, -col at 270
	private static int CellCol(int col, int rotation, int i) {
		// Example: head at column 5 with rotation 270 gives columns 5, 4, 3 for i = 0, 1, 2.
		return col + (rotation == 90 ? i : rotation == 270 ? -i : 0);
	}

	private static int CellRow(int row, int rotation, int i) {
		return row + (rotation == 0 ? i : rotation == 180 ? -i : 0);
	}

	private static bool IsInside(int length, int col, int row, int rotation) {
		for (int i = 0; i < length; ++i) {
			int c = CellCol(col, rotation, i);
			int r = CellRow(row, rotation, i);
			// A boat sticking out at either end fails; for example, length 3 at row 8 with
			// rotation 0 reaches row 10.
			if (c < 0 || c >= SIZE || r < 0 || r >= SIZE) {
				return false;
			}
		}
		return true;
	}

	// Smallest distance between the cells of two boats, diagonals counting 1: 0 when they overlap, 1 when they touch
	private static int Distance(int lengthA, int colA, int rowA, int rotationA, int lengthB, int colB, int rowB, int rotationB) {
		int distance = int.MaxValue;
		for (int i = 0; i < lengthA; ++i) {
			for (int j = 0; j < lengthB; ++j) {
				int dc = Mathf.Abs(CellCol(colA, rotationA, i) - CellCol(colB, rotationB, j));
				int dr = Mathf.Abs(CellRow(rowA, rotationA, i) - CellRow(rowB, rotationB, j));
				// Chebyshev distance: cells (2, 3) and (3, 4) give max(1, 1) = 1, diagonal
				// neighbours.
				distance = Mathf.Min(distance, Mathf.Max(dc, dr));
			}
		}
		return distance;
	}
}
