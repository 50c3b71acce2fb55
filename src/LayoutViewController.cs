/*
 * Lets a player drag boats onto a 10x10 grid, rotate them, and confirm the layout before a match.
 * While layout is enabled, Update starts a drag when a press hits a boat, snaps the boat to the
 * cell under the mouse, and selects it on release. ValidateLayout then branches on the game mode.
 * Online, it saves the layout and hands it to the search controller. Against the CPU, it builds a
 * game against a random grid. In local two-player play, it stores player A's layout, reruns Init
 * for player B, and then starts the game. Online, Update also polls socket messages and sends
 * timed pings.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LayoutViewController : MonoBehaviour, IFocusable {

	public Grid grid;
	public Canvas worldCanvas;
	public GameObject bottomPanel;
	public Button validateLayoutButton;
	public GameObject introPanel;
	public Text introLabel;
	public SearchingGameViewController searchGameViewController;

	private Boat draggedBoat;
	private Boat selectedBoat;
	private Vector3 offset;
	private bool layoutEnabled;

	/// <summary>
	/// Null while the first local player is placing boats, and set once that player validates. Init
	/// and ValidateLayout read it to tell the two turns apart.
	/// </summary>
	private Hashtable gridLayoutA;
	private Hashtable gridLayoutB; 

	/// <summary>
	/// Pings sent since the last Pong. A Pong resets it to 0, and SendPing disconnects when it
	/// reaches 4.
	/// </summary>
	private int unansweredPings = 0;
	/// <summary>
	/// Seconds left until the next ping. Update counts it down and resets it to Online.PING_TIME
	/// after each send.
	/// </summary>
	private float pingTimer = Online.PING_TIME;

	// Use this for initialization
	void Start () {
		FocusController.Instance.Push(this);
		Init();
	}

	/// <summary>
	/// Clears any drag and selection and turns input off until CloseIntro runs. It also removes all
	/// boats and reloads a starting layout, so it can safely run a second time for player B.
	/// </summary>
	private void Init() {
		draggedBoat = null;
		Unselect();
		DisableLayout();
		grid.RemoveBoats();
		
		// Player 1
		if (gridLayoutA == null) {
			grid.pirateBoats = false;
		} 
		
		// Player 2
		else {
			grid.pirateBoats = true;
		}
		
		// A saved layout is reused only in online or CPU games, so both local players start from
		// the default grid.
		if ((Data.Instance.online || Data.Instance.cpu) && PlayerPrefs.HasKey(Setting.BOAT_LAYOUT_VERSION_2.ToString())) {
			grid.LoadState(MiniJsonExtensions.hashtableFromJson(PlayerPrefs.GetString(Setting.BOAT_LAYOUT_VERSION_2.ToString())));
		} else {
			grid.LoadState(Grid.DefaultGrid());
		}

		introPanel.SetActive(true);
		
		if (Data.Instance.online || Data.Instance.cpu) {
			introLabel.text = Localization.Instance.Localize("LayoutPhase");
		} else {
			// Player 1
			if (gridLayoutA == null) {	
				introLabel.text = Localization.Instance.Localize("LayoutPhasePlayerA");
			}
			// Player 2
			else {
				introLabel.text = Localization.Instance.Localize("LayoutPhasePlayerB");
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		// The UI check stops clicks on buttons, such as rotate or validate, from starting a drag
		// or clearing the selection.
		if (Input.GetMouseButtonDown(0) && layoutEnabled && !IsPointerOverUI()) {
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit)) {
				Boat boat = hit.collider.gameObject.GetComponent<Boat>();
				if (boat != null) {
					draggedBoat = boat;
					// Stores where on the boat it was grabbed so the boat does not jump to the
					// cursor. Grabbing at x 3.4 on a boat at col 3 gives an offset x of 0.4.
					offset = grid.GetGridPointPointedByMouse() - new Vector3(boat.col * 1f, 0.1f, boat.row * 1f);
					Unselect();
				} 
			}
			
			// A press on empty space, or on something that is not a boat, clears the selection.
			if (draggedBoat == null) {
				Unselect();
			}
			
		}
		
		if (Input.GetMouseButtonUp(0)) {
			if (draggedBoat != null) {
				Select(draggedBoat);
				draggedBoat = null;
			}
		}
		
		if (draggedBoat != null) {
			Vector3 point = grid.GetGridPointPointedByMouse() - offset;
			// Adding 0.5 before the int cast rounds to the nearest cell for non-negative values.
			// For example, 2.6 becomes 3.1, which gives col 3.
			point += new Vector3(0.5f, 0f, 0.5f);
			int col = (int) ((point.x / 1f));
			int row = (int) ((point.z / 1f));
			
			// Ajust the drag boundaries to the boat orientation
			if (draggedBoat.rotation == 0) {
				col = Mathf.Max(0, Mathf.Min(9, col));
				row = Mathf.Max(0, Mathf.Min((10 - draggedBoat.length), row));
			} else if (draggedBoat.rotation == 90) {
				col = Mathf.Max(0, Mathf.Min((10 - draggedBoat.length), col));
				row = Mathf.Max(0, Mathf.Min(9, row));
			} else if (draggedBoat.rotation == 180) {
				col = Mathf.Max(0, Mathf.Min(9, col));
				row = Mathf.Max((draggedBoat.length - 1), Mathf.Min(9, row));	// min boundary negative
			} else if (draggedBoat.rotation == 270) {
				col = Mathf.Max((draggedBoat.length - 1), Mathf.Min(9, col));	// min boundary negative
				row = Mathf.Max(0, Mathf.Min(9, row));
			}
			
			// A move onto an overlapping cell is ignored, so the boat stays at its last free
			// position until the mouse reaches a free one.
			if (!grid.BoatOverlapsWithOtherBoats(draggedBoat, col, row, draggedBoat.rotation)) {
				draggedBoat.col = col;
				draggedBoat.row = row;
				draggedBoat.UpdateTransform();
				grid.ShowInvalidBoats();
				UpdateUI();
			}
		}
		
		// At most one queued message is handled per frame.
		if (Data.Instance.online) {
			string message = Online.Instance.GetMessage();
			if (message != null) {
				OnWebsocketMessageReceived(message);
			}
			pingTimer -= Time.deltaTime;
			if (pingTimer <= 0f) {
				SendPing();
				pingTimer = Online.PING_TIME;
			}
		}
	}

	private void OnWebsocketMessageReceived(string message) {
		Debug.Log (">>>>>> " + message);

		Hashtable jsonObj = MiniJsonExtensions.hashtableFromJson(message);
		// Ping is answered with Pong, and Pong resets the unanswered counter. Every other command
		// goes to the search controller.
		string command = jsonObj["Command"].ToString();
		
		if (command.Equals("Ping")) {
			Online.Instance.Send(MessageFactory.CreatePongMessage());
		} 
		else if (command.Equals("Pong")) {
			unansweredPings = 0;
		} 
		else {
			searchGameViewController.HandleMessage(command, jsonObj);
		}
	}


	public void RotateBoat() {
		if (selectedBoat != null) {
			// Cycles through 0, 90, 180 and 270. Bounds and overlap are not checked here;
			// ShowInvalidBoats marks the result, and UpdateUI sets the button from
			// BoatLayoutIsValid.
			selectedBoat.rotation = (selectedBoat.rotation + 90) % 360;
			selectedBoat.UpdateTransform();
			
			grid.ShowInvalidBoats();
			UpdateUI();
		}
	}
	
	private void Select(Boat boat) {
		selectedBoat = boat;
		worldCanvas.gameObject.SetActive(true);
		// Places the world-space canvas 1.5 units above the selected boat.
		worldCanvas.transform.position = selectedBoat.transform.position + new Vector3(0f, 1.5f, 0f);
	}
	
	private void Unselect() {
		worldCanvas.gameObject.SetActive(false);
		selectedBoat = null;
	}
	
	public void ValidateLayout() {
		if (grid.BoatLayoutIsValid()) {
			grid.ApplyBoatsToGrid();

			// Online games
			if (Data.Instance.online) {
				// Input stays off while the search controller looks for an opponent.
				DisableLayout();
				Hashtable layout = grid.SaveState();
				PlayerPrefs.SetString(Setting.BOAT_LAYOUT_VERSION_2.ToString(), MiniJsonExtensions.toJson(layout));
				PlayerPrefs.Save();
				searchGameViewController.gridLayout = layout; 
				searchGameViewController.Open();
			} 

			// CPU game
			else if (Data.Instance.cpu) {
				Hashtable layout = grid.SaveState();
				PlayerPrefs.SetString(Setting.BOAT_LAYOUT_VERSION_2.ToString(), MiniJsonExtensions.toJson(layout));
				PlayerPrefs.Save();
				Hashtable cpuLayout = Grid.RandomGrid();
				Data.Instance.game = Game.BuildState(layout, Localization.Instance.Localize("PlayerName"), PlayerType.HUMAN, cpuLayout, Localization.Instance.Localize("CpuName"), PlayerType.CPU);
				Application.LoadLevel("Game");
			} 
			
			// Local multiplayer game
			else {
				// Player 1
				if (gridLayoutA == null) {
					// Because gridLayoutA is now set, Init switches to pirate boats and the player
					// B intro text.
					gridLayoutA = grid.SaveState();
					Init();
				}
				// Player 2
				else {
					gridLayoutB = grid.SaveState();
					Data.Instance.game = Game.BuildState(gridLayoutA, Localization.Instance.Localize("PlayerAName"), PlayerType.HUMAN, gridLayoutB, Localization.Instance.Localize("PlayerBName"), PlayerType.HUMAN);
					Application.LoadLevel("Game");
				}
			}
		}
	}

	public void EnableLayout() {
		bottomPanel.SetActive(true);
		layoutEnabled = true;
	}
	
	public void DisableLayout() {
		bottomPanel.SetActive(false);
		layoutEnabled = false;
	}
	
	private void UpdateUI() {
		if (grid.BoatLayoutIsValid()) {
			validateLayoutButton.interactable = true;
		} else {
			validateLayoutButton.interactable = false;
		}
	}

	public void CloseIntro() {
		introPanel.SetActive(false);
		EnableLayout();
	}

	public void Close() {
		if (Data.Instance.online) {
			Application.LoadLevel("Profile");
		} else {
			Application.LoadLevel("Menu");
		}
	}

	private void SendPing() {
		Online.Instance.Send(MessageFactory.CreatePingMessage());
		Debug.Log("unansweredPings=" + unansweredPings);
		// The check runs before the increment, so the fifth send, after four pings went
		// unanswered, triggers the disconnect.
		if (unansweredPings == 4) {
			Online.Instance.Disconnect();
			AlertViewController.Instance.Show(Localization.Instance.Localize("ConnectionLostMessage"), GoToMenu);
		}
		unansweredPings++;
	}
	
	private void GoToMenu() {
		Application.LoadLevel("Menu");
	}

	/// <summary>
	/// Pointer id -1 is the mouse and 0 is the first touch, so both input kinds are covered.
	/// </summary>
	private bool IsPointerOverUI() {
		return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(-1)
		|| UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(0);
	}
}
