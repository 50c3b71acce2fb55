// Stand-in for the game's server: its state, all in memory. Users, their stats, lives and purchases;
// the realtime side: websockets by user, the automatch queue, the pairs waiting for confirmation and the matches.
// Callers hold the lock on the GameServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public class User
{
	public long id;
	public string login;		// the email, or "<provider>:<provider's id>"
	public string alias;
	public string password;
	public int lives = 3;
	public int maxLives = 3;
	public int extraLives;
	public bool infiniteLives;
	public DateTime nextLifeAt;	// while lives < maxLives
	public int wins;
	public int losses;
	public int points;
	public JsonNode layout;		// GridLayout of the last JoinRoom automatchQueue
}

public class Match
{
	public string id;
	public User[] players;
	public bool[] confirmed = new bool[2];
	public Timer timer;
	public HashSet<(int, int)>[] boatCells;	// per player, the boat cells not hit yet
}

public class GameServer
{
	private static readonly int[] BOAT_LENGTHS = { 2, 3, 3, 4, 5 };

	public double confirmDelay;
	public double rechargeSeconds;

	private readonly List<User> users = new List<User> ();
	private readonly Dictionary<long, WebSocket> sockets = new Dictionary<long, WebSocket> ();
	private readonly List<User> queue = new List<User> ();
	private readonly List<Match> pairings = new List<Match> ();
	private readonly Dictionary<string, Match> matches = new Dictionary<string, Match> ();

	public User Find (string login) => users.FirstOrDefault (u => u.login == login);

	public User Get (string userId) => users [int.Parse (userId) - 1];

	public User AddUser (string login, string alias, string password)
	{
		User u = new User { id = users.Count + 1, login = login, alias = alias, password = password };
		users.Add (u);
		return u;
	}

	/// <summary>Gives the user a new password and "mails" it.</summary>
	public void MailPassword (User u)
	{
		u.password = Guid.NewGuid ().ToString ("N") [..8];
		Console.WriteLine ("password for " + u.login + ": " + u.password);
	}

	//
	// Lives, purchases, stats, leaderboard
	//

	/// <summary>Lives come back one at a time, rechargeSeconds apart, up to maxLives.</summary>
	private void Recharge (User u)
	{
		while (u.lives < u.maxLives && DateTime.UtcNow >= u.nextLifeAt) {
			u.lives++;
			u.nextLifeAt = u.nextLifeAt.AddSeconds (rechargeSeconds);
		}
	}

	/// <summary>Call before lives drop below maxLives: a full user's recharge starts now.</summary>
	private void StartRecharge (User u)
	{
		Recharge (u);
		if (u.lives >= u.maxLives) {
			u.nextLifeAt = DateTime.UtcNow.AddSeconds (rechargeSeconds);
		}
	}

	private void TakeLife (User u)
	{
		if (u.infiniteLives) {
			return;
		}
		StartRecharge (u);
		if (u.lives > 0) {
			u.lives--;
		} else if (u.extraLives > 0) {
			u.extraLives--;
		}
	}

	public void GiveFreeLife (User u) => u.extraLives++;

	public void Purchase (User u, string itemId)
	{
		switch (itemId.Replace ("com.belbevel.battleship.", "")) {
		case "lifepacksmall":
			u.extraLives += 5;
			break;
		case "lifepackmedium":
			u.extraLives += 15;
			break;
		case "lifepackbig":
			u.extraLives += 40;
			break;
		case "lifelimitupgrade":
			StartRecharge (u);
			u.maxLives = 5;
			break;
		case "infinitelives":
			u.infiniteLives = true;
			break;
		}
	}

	/// <summary>Users who played at least one match, by points (most first), then by id.</summary>
	private List<User> Ranked () => users.Where (u => u.wins + u.losses > 0).OrderByDescending (u => u.points).ThenBy (u => u.id).ToList ();

	/// <summary>Without start/end: the page of 20 around that user (the top one when unranked).</summary>
	public object Leaderboard (long userId, int? start, int? end)
	{
		List<User> ranked = Ranked ();
		int rank = ranked.FindIndex (u => u.id == userId);
		int first = start ?? (rank < 0 ? 0 : Math.Max (0, Math.Min (rank - 10, ranked.Count - 20)));
		int last = end ?? first + 19;
		return new {
			count = ranked.Count,
			entries = ranked.Take (last + 1).Skip (first).Select ((u, i) => new { rank = first + i, u.alias, u.points }),
		};
	}

	private JsonObject PlayerStats (User u)
	{
		Recharge (u);
		List<User> ranked = Ranked ();
		int rank = ranked.IndexOf (u);
		int level = u.points / 100 + 1;
		return new JsonObject {
			["Command"] = "PlayerStats",
			["Level"] = level,
			["Rank"] = rank,
			["RankPercentage"] = rank < 0 ? 0 : rank * 100 / ranked.Count,
			["Wins"] = u.wins,
			["Losses"] = u.losses,
			["Points"] = u.points,
			["LevelLimit"] = level * 100,
			["LevelRatio"] = (u.points % 100) / 100.0,
			["Lives"] = u.lives,
			["MaxLives"] = u.maxLives,
			["ExtraLives"] = u.extraLives,
			["InfiniteLives"] = u.infiniteLives,
			["RechargeTimer"] = (int) Math.Ceiling (u.lives < u.maxLives ? (u.nextLifeAt - DateTime.UtcNow).TotalSeconds : rechargeSeconds),
		};
	}

	//
	// Realtime
	//

	public void Connect (User u, WebSocket ws) => sockets [u.id] = ws;

	/// <summary>The websocket ended: when it is still the user's one, the user leaves the queue.</summary>
	public void Disconnect (User u, WebSocket ws)
	{
		if (sockets.GetValueOrDefault (u.id) == ws) {
			sockets.Remove (u.id);
			queue.Remove (u);
		}
		try {
			ws.CloseOutputAsync (WebSocketCloseStatus.NormalClosure, "", default).Wait ();
		} catch (Exception) {
			// already gone
		}
	}

	private void Send (User u, JsonNode message) => Send (u, message.ToJsonString ());

	private void Send (User u, string text)
	{
		try {
			sockets [u.id].SendAsync (Encoding.UTF8.GetBytes (text), WebSocketMessageType.Text, true, default).Wait ();
		} catch (Exception) {
			// not connected
		}
	}

	public void Handle (User u, string text)
	{
		JsonNode m = JsonNode.Parse (text);
		switch ((string) m ["Command"]) {
		case "Ping":
			Send (u, new JsonObject { ["Command"] = "Pong" });
			break;
		case "GetPlayerStats":
			Send (u, PlayerStats (u));
			break;
		case "JoinRoom":
			Send (u, new JsonObject { ["Command"] = "JoinRoomSuccess", ["RoomId"] = (string) m ["RoomId"] });
			queue.Remove (u);
			if ((string) m ["RoomId"] == "automatchQueue") {
				u.layout = m ["Data"] ["GridLayout"];
				queue.Add (u);
				PairQueued ();
			}
			break;
		case "ConfirmAutomatch":
			Confirm (u);
			break;
		case "GameMessage":
			OnGameMessage (u, m, text);
			break;
		}
	}

	private void PairQueued ()
	{
		while (queue.Count >= 2) {
			Match p = new Match { players = new[] { queue [0], queue [1] } };
			queue.RemoveRange (0, 2);
			pairings.Add (p);
			p.timer = new Timer (_ => ConfirmTimeout (p), null, TimeSpan.FromSeconds (confirmDelay), Timeout.InfiniteTimeSpan);
			foreach (User u in p.players) {
				Send (u, new JsonObject { ["Command"] = "AutomatchFound", ["ConfirmDelay"] = (int) Math.Ceiling (confirmDelay) });
			}
		}
	}

	private void Confirm (User u)
	{
		Match p = pairings.FirstOrDefault (x => x.players.Contains (u));
		if (p == null) {
			return;
		}
		p.confirmed [Array.IndexOf (p.players, u)] = true;
		if (p.confirmed.All (c => c)) {
			pairings.Remove (p);
			p.timer.Dispose ();
			StartMatch (p);
		}
	}

	/// <summary>The one who confirmed goes back to the head of the queue.</summary>
	private void ConfirmTimeout (Match p)
	{
		lock (this) {
			if (!pairings.Remove (p)) {
				return;
			}
			for (int i = 0; i < 2; i++) {
				Send (p.players [i], new JsonObject { ["Command"] = "AutomatchCanceled", ["KeepSearching"] = p.confirmed [i] });
				if (p.confirmed [i]) {
					queue.Insert (0, p.players [i]);
				}
			}
			PairQueued ();
		}
	}

	private void StartMatch (Match match)
	{
		match.id = (matches.Count + 1).ToString ();
		matches [match.id] = match;
		match.boatCells = match.players.Select (u => BoatCells (u.layout)).ToArray ();
		JsonArray players = new JsonArray ();
		foreach (User u in match.players) {
			TakeLife (u);
			players.Add (new JsonObject { ["PlayerId"] = u.id, ["Name"] = u.alias, ["Type"] = "HUMAN", ["Grid"] = u.layout.DeepClone () });
		}
		string start = new JsonObject {
			["Command"] = "StartMatch",
			["MatchId"] = match.id,
			["Game"] = new JsonObject { ["Players"] = players },
		}.ToJsonString ();
		foreach (User u in match.players) {
			Send (u, start);
		}
	}

	/// <summary>The cells of the layout's boats, (col, row) as Grid lays them out.</summary>
	private static HashSet<(int, int)> BoatCells (JsonNode layout)
	{
		HashSet<(int, int)> cells = new HashSet<(int, int)> ();
		foreach (JsonNode boat in layout ["Boats"].AsArray ()) {
			int rotation = (int) boat ["Rotation"];
			for (int i = 0; i < BOAT_LENGTHS [(int) boat ["Type"]]; i++) {
				cells.Add (((int) boat ["Col"] + (rotation == 90 ? i : rotation == 270 ? -i : 0), (int) boat ["Row"] + (rotation == 0 ? i : rotation == 180 ? -i : 0)));
			}
		}
		return cells;
	}

	/// <summary>Relayed as is; the match ends when a FIRE_ACTION hits the last boat cell of the other player.</summary>
	private void OnGameMessage (User sender, JsonNode m, string text)
	{
		Match match = matches [(string) m ["MatchId"]];
		int other = 1 - Array.IndexOf (match.players, sender);
		Send (match.players [other], text);
		JsonNode action = m ["ActionData"];
		HashSet<(int, int)> left = match.boatCells [other];
		if ((string) action ["ActionType"] == "FIRE_ACTION" && left.Remove (((int) action ["Col"], (int) action ["Row"])) && left.Count == 0) {
			sender.wins++;
			sender.points += 10;
			match.players [other].losses++;
		}
	}
}
