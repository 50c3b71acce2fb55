/*
 * Shows a scrolling window of at most 40 leaderboard rows fetched over HTTP. Update asks for a
 * 20-rank page just above or below the loaded range when the list is scrolled past either edge.
 * OnLeaderboardReceived merges that page into leaderboardEntries and the child cells named "Rank
 * n", trims the opposite end back to 40, and shifts the scroll position to make up for it.
 * loadingTop and loadingBottom allow only one request at a time and tell the callback which end to
 * merge into.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LeaderboardViewController : MonoBehaviour, IFocusable {

	public const int LEADERBOARD_PAGE_COUNT = 20;
	public const int LEADERBOARD_MAX_COUNT = 40;

	public GameObject leaderboardPanel;
	public RectTransform leaderboardList;
	public LockableScrollRect scrollRect;
	public Transform leaderboardCellPrefab;
	public float cellHeight;
	public Button myRankButton;

	/// <summary>
	/// Hashtables with rank, alias and points, kept in the same order as the child cells.
	/// </summary>
	private ArrayList leaderboardEntries = new ArrayList();

	private bool loadingTop;
	private bool loadingBottom;
	/// <summary>
	/// topRank and bottomRank are the ranks of the first and last loaded entries, or 0 when the
	/// list is empty.
	/// </summary>
	private int topRank;
	private int bottomRank;
	private int totalCount;

	private bool opened;

	void Update () {
		if (opened && leaderboardList.childCount > 0) {
			// We are at the top of the scroll
			if (leaderboardList.anchoredPosition.y < 0) {
				LoadLeaderboardTop();
			} 
			// We are at the bottom of the scroll
			else if (leaderboardList.sizeDelta.y - leaderboardList.anchoredPosition.y < scrollRect.transform.GetComponent<RectTransform>().sizeDelta.y) {
				LoadLeaderboardBottom();
			}
		}
		// Drag is locked after every load and unlocked only once the button is released, which
		// stops an ongoing drag from carrying on through new rows.
		if (!Input.GetMouseButton(0)) {
			scrollRect.UnlockDrag();
		}
	}

	public void Open(bool hasRank) {
		opened = true;
		FocusController.Instance.Push(this);
		leaderboardPanel.SetActive(true);
		if (hasRank) {
			myRankButton.interactable = true;
			MyRank();
		} else {
			myRankButton.interactable = false;
			Top();
		}
	}
	
	public void Close() {
		opened = false;
		FocusController.Instance.Remove(this);
		leaderboardPanel.SetActive(false);
	}

	public void Top() {
		if (loadingTop || loadingBottom) {
			return;
		}
		ClearList();
		// Set so the callback appends the response at the bottom.
		loadingBottom = true;
		LoadLeaderboard(0, LEADERBOARD_MAX_COUNT - 1);
	}

	public void MyRank() {
		if (loadingTop || loadingBottom) {
			return;
		}
		ClearList();
		loadingBottom = true;
		// Minus one omits start and end from the URL, leaving the choice of page to the server.
		LoadLeaderboard(-1, -1);
	}

	private void ClearList() {
		for (int i = leaderboardList.childCount - 1; i >= 0; i--) {
			Destroy(leaderboardList.GetChild(i).gameObject);
		}
		leaderboardEntries.Clear();
		scrollRect.StopMovement();
		leaderboardList.anchoredPosition = new Vector2();
	}
	
	/// <summary>
	/// Checks if loading one more page on top is possible and calls LoadLeaderboard
	/// </summary>
	private void LoadLeaderboardTop() {
		// For example, topRank 25 requests ranks 5..24, and topRank 10 requests 0..9. A topRank of
		// 0 means nothing lies above.
		if (loadingTop || loadingBottom || totalCount == 0 || topRank == 0) {
			return;
		}
		
		int start = Mathf.Max(0, topRank - LEADERBOARD_PAGE_COUNT);
		int end = Mathf.Max (0, topRank - 1);
		
		loadingTop = true;
		LoadLeaderboard(start, end);
	}

	/// <summary>
	/// Checks if loading one more page at the bottom is possible and calls LoadLeaderboard
	/// </summary>
	private void LoadLeaderboardBottom() {
		if (loadingTop || loadingBottom || totalCount == 0) {
			return;
		}
		int max = totalCount - 1;
		// We are at the bottom of the leaderboard
		if (bottomRank == max) {
			return;
		}
		
		// For example, bottomRank 39 with totalCount 50 requests ranks 40..49.
		int start = Mathf.Min(max, bottomRank + 1);
		int end = Mathf.Min(max, bottomRank + LEADERBOARD_PAGE_COUNT);
		
		loadingBottom = true;
		LoadLeaderboard(start, end);
	}

	private void LoadLeaderboard(int start, int end) {
		string url = Online.GetURL("battleship/leaderboard?userId=" + Online.Instance.userId);
		if (start >= 0 && end >= 0) {
			url += "&start=" + start + "&end=" + end;
		}
		HTTP.Request request = new HTTP.Request("GET", url);
		request.Send(OnLeaderboardReceived);
	}

	private void OnLeaderboardReceived(HTTP.Request request) {
		HTTP.Response response = request.response;
		
		if (response.status == 200) {
			Hashtable jsonResponse = MiniJsonExtensions.hashtableFromJson(response.Text);
			totalCount = int.Parse(jsonResponse["count"].ToString());
			ArrayList entries = (ArrayList) jsonResponse["entries"];
			
			ArrayList remove = new ArrayList();
			if (loadingTop) {
				// Insert entries on top
				leaderboardEntries.InsertRange(0, entries);
				// Remove elements on bottom if necessary
				int count = Mathf.Max(0, leaderboardEntries.Count - LEADERBOARD_MAX_COUNT);
				remove = new ArrayList(leaderboardEntries.GetRange(
					leaderboardEntries.Count - count, count));
				leaderboardEntries.RemoveRange(leaderboardEntries.Count - count, count);
				AddRows(entries, true);
				RemoveRows(remove);
				// Workaround to avoid the list to scroll when adding elements on top
				leaderboardList.anchoredPosition = new Vector2(leaderboardList.anchoredPosition.x,
				                                               leaderboardList.anchoredPosition.y + entries.Count * cellHeight);
			} else {
				// Insert entries on bottom
				leaderboardEntries.AddRange(entries);
				// Remove elements on top if necessary
				int count = Mathf.Max(0, leaderboardEntries.Count - LEADERBOARD_MAX_COUNT);
				remove = new ArrayList(leaderboardEntries.GetRange(0, count));
				leaderboardEntries.RemoveRange(0, count);
				AddRows(entries, false);
				RemoveRows(remove);
				// Rows removed from the top would pull the rest up, so the offset shrinks by their
				// height.
				leaderboardList.anchoredPosition = new Vector2(leaderboardList.anchoredPosition.x,
				                                               leaderboardList.anchoredPosition.y - remove.Count * cellHeight);
			}
			
			// Update rank variables
			if (leaderboardEntries.Count > 0) {
				topRank = int.Parse(((Hashtable) leaderboardEntries[0])["rank"].ToString());
				bottomRank = int.Parse(((Hashtable) leaderboardEntries[leaderboardEntries.Count - 1])["rank"].ToString());
			} else {
				topRank = 0;
				bottomRank = 0;
			}
			
			scrollRect.LockDrag();
			
			loadingTop = false;
			loadingBottom = false;
		} else {
			Debug.Log("error loading leaderboard " + response.status);
			// Both flags are cleared on error too, so the next scroll past an edge can retry.
			loadingTop = false;
			loadingBottom = false;
		}
	}

	private void AddRows(ArrayList entries, bool top) {
		for (int i = 0; i < entries.Count; i++) {
			Hashtable entry = (Hashtable) entries[i];
			int rank = int.Parse(entry["rank"].ToString());
			RectTransform leaderboardCell = (RectTransform) Instantiate(leaderboardCellPrefab);
			leaderboardCell.name = "Rank " + rank;
			leaderboardCell.SetParent(leaderboardList, false);
			if (top) {
				// Setting index i keeps a page added at the top in server order.
				leaderboardCell.SetSiblingIndex(i);
			}
			LeaderboardCell leaderboardCellController = leaderboardCell.GetComponent<LeaderboardCell>();
			leaderboardCellController.Init(rank, entry["alias"].ToString(), int.Parse(entry["points"].ToString()));
		}
	}

	private void RemoveRows(ArrayList entries) {
		for (int i = 0; i < entries.Count; i++) {
			Hashtable entry = (Hashtable) entries[i];
			int rank = int.Parse(entry["rank"].ToString());
			// Rows are found by the "Rank n" name given in AddRows, so each rank must appear once
			// in the list.
			RectTransform leaderboardCell = (RectTransform) leaderboardList.FindChild("Rank " + rank);
			Destroy(leaderboardCell.gameObject);
			// Destroy takes effect only at the end of the frame, so the cell is detached now to
			// drop it from childCount and FindChild at once.
			leaderboardCell.parent = null;
		}
	}
}
