// Stand-in for the game's server: its state, all in memory. Users and their stats, lives and
// purchases; the realtime side: websocket connections by user, the automatch queue, the pairs
// waiting for confirmation and the matches (relayed game messages, shots followed to find the winner).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;

public class User
{
	public long id;
	public string email;			// email users
	public string provider;		// "GameCenter", "GooglePlayGameServices", "Facebook" for the others
	public string providerId;
	public string alias;
	public string password;
	public int lives = 3;
	public int maxLives = 3;
	public int extraLives;
	public bool infiniteLives;
	public DateTime? nextLifeAt;	// while lives < maxLives
	public int wins;
	public int losses;
	public int points;
	public JsonNode layout;		// GridLayout of the last JoinRoom automatchQueue
}

/// <summary>
/// One websocket of a user. Messages go through the outbox, written by a single loop, so they
/// leave in the order they were queued.
/// </summary>
public class Connection
{
	public long userId;
	public Channel<string> outbox = Channel.CreateUnbounded<string> ();
}

public class Pairing
{
	public User a;
	public User b;
	public bool confirmedA;
	public bool confirmedB;
	public Timer timer;
}

public class Match
{
	public string id;
	public User[] players;
	public HashSet<(int, int)>[] boatCellsLeft;	// per player, the boat cells not hit yet
	public bool finished;
}

public class GameServer
{
	public const string AUTOMATCH_QUEUE_ID = "automatchQueue";
	public const int LEADERBOARD_PAGE = 20;
	public static readonly int[] BOAT_LENGTHS = { 2, 3, 3, 4, 5 };

	public double confirmDelay;
	public double rechargeSeconds;

	private readonly object gate = new object ();
	private readonly List<User> users = new List<User> ();
	private readonly Dictionary<long, Connection> connections = new Dictionary<long, Connection> ();
	private readonly List<User> queue = new List<User> ();
	private readonly List<Pairing> pairings = new List<Pairing> ();
	private readonly Dictionary<string, Match> matches = new Dictionary<string, Match> ();
	private int lastMatchId;

	public GameServer (double confirmDelay, double rechargeSeconds)
	{
		this.confirmDelay = confirmDelay;
		this.rechargeSeconds = rechargeSeconds;
	}

	//
	// Users
	//

	public static string NewPassword ()
	{
		const string chars = "abcdefghjkmnpqrstuvwxyz23456789";
		char[] p = new char[8];
		for (int i = 0; i < p.Length; i++) {
			p [i] = chars [Random.Shared.Next (chars.Length)];
		}
		return new string (p);
	}

	public static void MailPassword (string email, string password)
	{
		Console.WriteLine ("password for " + email + ": " + password);
		Console.Out.Flush ();
	}

	/// <summary>Null when the email is taken.</summary>
	public User RegisterEmail (string email, string alias)
	{
		lock (gate) {
			if (FindByEmail (email) != null) {
				return null;
			}
			User u = NewUser (alias, NewPassword ());
			u.email = email;
			return u;
		}
	}

	public User AuthenticateEmail (string email, string password)
	{
		lock (gate) {
			User u = FindByEmail (email);
			return u != null && u.password == password ? u : null;
		}
	}

	/// <summary>Gives the user of that email a new password; null when unknown.</summary>
	public string ResetPassword (string email)
	{
		lock (gate) {
			User u = FindByEmail (email);
			if (u == null) {
				return null;
			}
			u.password = NewPassword ();
			return u.password;
		}
	}

	/// <summary>Null when that provider id is taken.</summary>
	public User RegisterProvider (string provider, string providerId, string alias, string password)
	{
		lock (gate) {
			if (FindByProvider (provider, providerId) != null) {
				return null;
			}
			User u = NewUser (alias, password);
			u.provider = provider;
			u.providerId = providerId;
			return u;
		}
	}

	public User AuthenticateProvider (string provider, string providerId, string password)
	{
		lock (gate) {
			User u = FindByProvider (provider, providerId);
			return u != null && u.password == password ? u : null;
		}
	}

	public bool HasUser (long userId)
	{
		lock (gate) {
			return FindById (userId) != null;
		}
	}

	private User NewUser (string alias, string password)
	{
		User u = new User { id = users.Count + 1, alias = alias, password = password };
		users.Add (u);
		return u;
	}

	private User FindById (long userId)
	{
		return userId >= 1 && userId <= users.Count ? users [(int) (userId - 1)] : null;
	}

	private User FindByEmail (string email)
	{
		return users.FirstOrDefault (u => u.email != null && string.Equals (u.email, email, StringComparison.OrdinalIgnoreCase));
	}

	private User FindByProvider (string provider, string providerId)
	{
		return users.FirstOrDefault (u => u.provider == provider && u.providerId == providerId);
	}

	//
	// Lives, purchases, stats, leaderboard
	//

	private void Recharge (User u, DateTime now)
	{
		if (u.lives >= u.maxLives) {
			u.nextLifeAt = null;
			return;
		}
		if (u.nextLifeAt == null) {
			u.nextLifeAt = now.AddSeconds (rechargeSeconds);
		}
		while (u.lives < u.maxLives && now >= u.nextLifeAt.Value) {
			u.lives++;
			u.nextLifeAt = u.nextLifeAt.Value.AddSeconds (rechargeSeconds);
		}
		if (u.lives >= u.maxLives) {
			u.nextLifeAt = null;
		}
	}

	private void TakeLife (User u)
	{
		DateTime now = DateTime.UtcNow;
		Recharge (u, now);
		if (u.infiniteLives) {
			return;
		}
		if (u.lives > 0) {
			u.lives--;
			Recharge (u, now);
		} else if (u.extraLives > 0) {
			u.extraLives--;
		}
	}

	/// <summary>False when the user is unknown.</summary>
	public bool GiveFreeLife (long userId)
	{
		lock (gate) {
			User u = FindById (userId);
			if (u == null) {
				return false;
			}
			u.extraLives++;
			return true;
		}
	}

	/// <summary>"" when done, else the error text.</summary>
	public string Purchase (long userId, string itemId)
	{
		lock (gate) {
			User u = FindById (userId);
			if (u == null) {
				return "UnknownUser";
			}
			switch (itemId) {
			case "com.belbevel.battleship.lifepacksmall":
				u.extraLives += 5;
				break;
			case "com.belbevel.battleship.lifepackmedium":
				u.extraLives += 15;
				break;
			case "com.belbevel.battleship.lifepackbig":
				u.extraLives += 40;
				break;
			case "com.belbevel.battleship.lifelimitupgrade":
				Recharge (u, DateTime.UtcNow);
				u.maxLives = 5;
				Recharge (u, DateTime.UtcNow);
				break;
			case "com.belbevel.battleship.infinitelives":
				u.infiniteLives = true;
				break;
			default:
				return "UnknownItem";
			}
			return "";
		}
	}

	/// <summary>Users who played at least one match, by points (most first), then by id.</summary>
	private List<User> Ranked ()
	{
		return users.Where (u => u.wins + u.losses > 0).OrderByDescending (u => u.points).ThenBy (u => u.id).ToList ();
	}

	/// <summary>start/end &lt; 0: the page of LEADERBOARD_PAGE around that user (the top one when unranked).</summary>
	public JsonObject Leaderboard (long userId, int start, int end)
	{
		lock (gate) {
			List<User> ranked = Ranked ();
			int count = ranked.Count;
			if (start < 0 || end < 0) {
				int rank = ranked.FindIndex (u => u.id == userId);
				start = rank < 0 ? 0 : Math.Max (0, Math.Min (rank - LEADERBOARD_PAGE / 2, count - LEADERBOARD_PAGE));
				end = start + LEADERBOARD_PAGE - 1;
			}
			end = Math.Min (end, count - 1);
			JsonArray entries = new JsonArray ();
			for (int i = start; i <= end; i++) {
				entries.Add (new JsonObject { ["rank"] = i, ["alias"] = ranked [i].alias, ["points"] = ranked [i].points });
			}
			return new JsonObject { ["count"] = count, ["entries"] = entries };
		}
	}

	private JsonObject PlayerStats (User u)
	{
		DateTime now = DateTime.UtcNow;
		Recharge (u, now);
		List<User> ranked = Ranked ();
		int rank = ranked.IndexOf (u);
		int level = u.points / 100 + 1;
		double timer = u.nextLifeAt == null ? rechargeSeconds : (u.nextLifeAt.Value - now).TotalSeconds;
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
			["RechargeTimer"] = (int) Math.Ceiling (Math.Max (0, timer)),
		};
	}

	//
	// Realtime
	//

	/// <summary>Registers the websocket of a user; a previous one of the same user gets its outbox closed.</summary>
	public Connection Connect (long userId)
	{
		Connection c = new Connection { userId = userId };
		lock (gate) {
			Connection old;
			if (connections.TryGetValue (userId, out old)) {
				old.outbox.Writer.TryComplete ();
			}
			connections [userId] = c;
		}
		return c;
	}

	/// <summary>The websocket ended: when it is still the user's one, the user leaves the queue.</summary>
	public void Disconnect (Connection c)
	{
		lock (gate) {
			c.outbox.Writer.TryComplete ();
			Connection current;
			if (connections.TryGetValue (c.userId, out current) && current == c) {
				connections.Remove (c.userId);
				LeaveQueue (FindById (c.userId));
			}
		}
	}

	private void Send (User u, string message)
	{
		Connection c;
		if (connections.TryGetValue (u.id, out c)) {
			c.outbox.Writer.TryWrite (message);
		}
	}

	private void Send (User u, JsonObject message)
	{
		Send (u, message.ToJsonString ());
	}

	private static JsonObject Command (string name)
	{
		return new JsonObject { ["Command"] = name };
	}

	public void Handle (Connection c, string text)
	{
		JsonObject m;
		try {
			m = JsonNode.Parse (text) as JsonObject;
		} catch (Exception) {
			return;
		}
		if (m == null) {
			return;
		}
		lock (gate) {
			User u = FindById (c.userId);
			switch (Str (m ["Command"])) {
			case "Ping":
				Send (u, Command ("Pong"));
				break;
			case "GetPlayerStats":
				Send (u, PlayerStats (u));
				break;
			case "JoinRoom":
				string roomId = Str (m ["RoomId"]);
				JsonObject success = Command ("JoinRoomSuccess");
				success ["RoomId"] = roomId;
				Send (u, success);
				if (roomId == AUTOMATCH_QUEUE_ID) {
					JsonObject data = m ["Data"] as JsonObject;
					JoinQueue (u, data == null ? null : data ["GridLayout"]?.DeepClone ());
				} else {
					LeaveQueue (u);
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
	}

	private Pairing FindPairing (User u)
	{
		return pairings.FirstOrDefault (p => p.a == u || p.b == u);
	}

	private void JoinQueue (User u, JsonNode layout)
	{
		u.layout = layout;
		if (!queue.Contains (u) && FindPairing (u) == null) {
			queue.Add (u);
		}
		PairQueued ();
	}

	private void LeaveQueue (User u)
	{
		queue.Remove (u);
		Pairing p = FindPairing (u);
		if (p != null) {
			// The other one goes back to the head of the queue, without a message.
			pairings.Remove (p);
			p.timer.Dispose ();
			queue.Insert (0, p.a == u ? p.b : p.a);
			PairQueued ();
		}
	}

	private void PairQueued ()
	{
		while (queue.Count >= 2) {
			Pairing p = new Pairing { a = queue [0], b = queue [1] };
			queue.RemoveRange (0, 2);
			pairings.Add (p);
			p.timer = new Timer (_ => ConfirmTimeout (p), null, TimeSpan.FromSeconds (confirmDelay), Timeout.InfiniteTimeSpan);
			JsonObject found = Command ("AutomatchFound");
			found ["ConfirmDelay"] = (int) Math.Ceiling (confirmDelay);
			Send (p.a, found);
			Send (p.b, found);
		}
	}

	private void Confirm (User u)
	{
		Pairing p = FindPairing (u);
		if (p == null) {
			return;
		}
		if (p.a == u) {
			p.confirmedA = true;
		} else {
			p.confirmedB = true;
		}
		if (p.confirmedA && p.confirmedB) {
			pairings.Remove (p);
			p.timer.Dispose ();
			StartMatch (p.a, p.b);
		}
	}

	private void ConfirmTimeout (Pairing p)
	{
		lock (gate) {
			if (!pairings.Remove (p)) {
				return;
			}
			p.timer.Dispose ();
			List<User> stay = new List<User> ();
			foreach ((User u, bool confirmed) in new[] { (p.a, p.confirmedA), (p.b, p.confirmedB) }) {
				JsonObject canceled = Command ("AutomatchCanceled");
				canceled ["KeepSearching"] = confirmed;
				Send (u, canceled);
				if (confirmed) {
					stay.Add (u);
				}
			}
			queue.InsertRange (0, stay);
			PairQueued ();
		}
	}

	private void StartMatch (User a, User b)
	{
		Match match = new Match {
			id = (++lastMatchId).ToString (),
			players = new[] { a, b },
			boatCellsLeft = new[] { BoatCells (a.layout), BoatCells (b.layout) },
		};
		matches [match.id] = match;
		TakeLife (a);
		TakeLife (b);

		JsonArray players = new JsonArray ();
		foreach (User u in match.players) {
			players.Add (new JsonObject { ["PlayerId"] = u.id, ["Name"] = u.alias, ["Type"] = "HUMAN", ["Grid"] = u.layout?.DeepClone () });
		}
		JsonObject start = Command ("StartMatch");
		start ["MatchId"] = match.id;
		start ["Game"] = new JsonObject { ["Players"] = players };
		Send (a, start);
		Send (b, start);
	}

	/// <summary>The cells of the layout's boats, less the cells of its "Shots".</summary>
	private static HashSet<(int, int)> BoatCells (JsonNode layout)
	{
		HashSet<(int, int)> cells = new HashSet<(int, int)> ();
		if (layout == null || layout ["Boats"] is not JsonArray boats) {
			return cells;
		}
		foreach (JsonNode boat in boats) {
			int type, col, row, rotation;
			if (boat == null || !TryInt (boat ["Type"], out type) || !TryInt (boat ["Col"], out col)
				|| !TryInt (boat ["Row"], out row) || !TryInt (boat ["Rotation"], out rotation)
				|| type < 0 || type >= BOAT_LENGTHS.Length) {
				continue;
			}
			rotation = ((rotation % 360) + 360) % 360;
			int dc = rotation == 90 ? 1 : rotation == 270 ? -1 : 0;
			int dr = rotation == 0 ? 1 : rotation == 180 ? -1 : 0;
			for (int i = 0; i < BOAT_LENGTHS [type]; i++) {
				cells.Add ((col + i * dc, row + i * dr));
			}
		}
		if (layout ["Shots"] is JsonArray shots) {
			foreach (JsonNode shot in shots) {
				int col, row;
				if (shot != null && TryInt (shot ["Col"], out col) && TryInt (shot ["Row"], out row)) {
					cells.Remove ((col, row));
				}
			}
		}
		return cells;
	}

	private void OnGameMessage (User sender, JsonObject m, string text)
	{
		Match match;
		if (!matches.TryGetValue (Str (m ["MatchId"]) ?? "", out match)) {
			return;
		}
		int me = Array.IndexOf (match.players, sender);
		if (me < 0) {
			return;
		}
		int other = 1 - me;
		Send (match.players [other], text);

		JsonObject action = m ["ActionData"] as JsonObject;
		long target;
		int col, row;
		if (match.finished || action == null || Str (action ["ActionType"]) != "FIRE_ACTION"
			|| !TryLong (action ["Target"], out target) || target != match.players [other].id
			|| !TryInt (action ["Col"], out col) || !TryInt (action ["Row"], out row)) {
			return;
		}
		HashSet<(int, int)> left = match.boatCellsLeft [other];
		if (left.Remove ((col, row)) && left.Count == 0) {
			match.finished = true;
			sender.wins++;
			sender.points += 10;
			match.players [other].losses++;
		}
	}

	//
	// JSON reading
	//

	public static string Str (JsonNode n)
	{
		if (n is JsonValue v) {
			string s;
			return v.TryGetValue<string> (out s) ? s : v.ToJsonString ();
		}
		return n?.ToJsonString ();
	}

	public static bool TryLong (JsonNode n, out long value)
	{
		value = 0;
		if (n is not JsonValue v) {
			return false;
		}
		double d;
		string s;
		if (v.TryGetValue<long> (out value)) {
			return true;
		}
		if (v.TryGetValue<double> (out d)) {
			value = (long) Math.Round (d);
			return true;
		}
		return v.TryGetValue<string> (out s) && long.TryParse (s, out value);
	}

	public static bool TryInt (JsonNode n, out int value)
	{
		long l;
		bool ok = TryLong (n, out l);
		value = (int) l;
		return ok;
	}
}
