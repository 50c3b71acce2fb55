/*
 * Runs the game against a server program launched for each test, with Peer as a second client
 * speaking the server's HTTP and websocket messages directly. ServerProcess starts the server on a
 * port the system picks, gathers its standard output and finds lines in it by regex, such as the
 * address it listens on or a password it printed. OnlineTests points the host at that address,
 * optionally with a preset account, and waits on real time as well as frames, because replies come
 * over the network.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Soomla.Store;
using Xunit;

// The server's stand-in, a program of its own on a free port; killed on Dispose.
public sealed class ServerProcess : IDisposable
{
	readonly StringBuilder printed = new();
	readonly Process process;
	public readonly string Address; // 127.0.0.1:PORT

	// policy: it holds port 65432 (one server at most may).
	public ServerProcess(bool policy = false)
	{
		// The server's build is found by swapping the tests' bin folder for the server's in this
		// assembly's path, so both must be built side by side.
		string dll = AppContext.BaseDirectory.Replace("/tests/bin/", "/stubs/Server/bin/") + "Server.dll";
		// Asking for port 0 lets the system choose a free one; the real one is read back from the
		// server's listening line.
		process = Process.Start(new ProcessStartInfo("dotnet", dll + " --urls http://127.0.0.1:0 --confirm-delay 2 --recharge-seconds 600 --policy-port "
			+ (policy ? 65432 : 0)) { RedirectStandardOutput = true });
		process.OutputDataReceived += (s, e) => { lock (printed) printed.AppendLine(e.Data); };
		process.BeginOutputReadLine();
		Address = WaitForLine(@"Now listening on: http://(\S+)");
		if (policy) {
			WaitForLine("(Socket policy on)");
		}
	}

	// The last password printed for that email (once not notThis).
	public string Password(string email, string notThis = null) => WaitForLine($"^password for {email}: (.*)$", notThis);

	string WaitForLine(string pattern, string notThis = null)
	{
		// Polls up to 1000 times, 10 ms apart, about 10 s in all; the delay sits in the loop's
		// step, so the first poll is immediate.
		for (int i = 0; i < 1000; i++, Task.Delay(10).Wait()) {
			lock (printed) {
				// The last match wins, so a value printed again later replaces an earlier one;
				// notThis keeps the wait going until a different value shows, as after a password
				// reset.
				string found = Regex.Matches(printed.ToString(), pattern, RegexOptions.Multiline).LastOrDefault()?.Groups[1].Value;
				if (found != null && found != notThis) {
					return found;
				}
			}
		}
		throw new TimeoutException("server: no " + pattern);
	}

	public void Dispose()
	{
		// Kills the whole process tree and waits, so the process is gone before the next test.
		process.Kill(true);
		process.WaitForExit();
	}
}

// The other player: a Google Play user over HTTP, then the websocket protocol.
public sealed class Peer
{
	// The default layout: boat t at col 2t, rows 0..length-1.
	public static readonly (int, int)[] BoatCells = new[] { 2, 3, 3, 4, 5 }
		.SelectMany((length, t) => Enumerable.Range(0, length).Select(row => (2 * t, row))).ToArray();
	readonly ClientWebSocket socket = new();
	readonly byte[] buffer = new byte[65536];
	public readonly long Id;
	public string MatchId;

	// Registers (unless known) and authenticates as the game does; connects.
	public Peer(ServerProcess server, string googleId, string alias)
	{
		// The same form goes to both endpoints with the game's own password constant; the register
		// reply is ignored, so a known id just goes on to authenticate.
		var form = new FormUrlEncodedContent(new Dictionary<string, string> {
			["googlePlayGameServicesId"] = googleId, ["alias"] = alias, ["password"] = LoginMethodViewController.GOOGLE_PLAY_GAME_SERVICES_PASSWORD });
		string Post(string path) => new HttpClient().PostAsync($"http://{server.Address}/auth/{path}", form).Result.Content.ReadAsStringAsync().Result;
		Post("registerWithGooglePlayGameServices");
		// The userId from the auth reply becomes Id and is passed in the websocket address.
		Id = Convert.ToInt64(Post("authenticateWithGooglePlayGameServices").hashtableFromJson()["userId"]);
		socket.ConnectAsync(new Uri($"ws://{server.Address}/realtime/connectWS?userId={Id}"), default).Wait();
	}

	Peer Send(object message)
	{
		// Serializes the anonymous object to JSON as one text frame and blocks until it is sent;
		// returning this lets a send chain into Expect.
		socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(message), WebSocketMessageType.Text, true, default).Wait();
		return this;
	}

	// The next message of that command (small: each comes whole)
	public Hashtable Expect(string command)
	{
		// Messages of other commands are read and dropped, so a later Expect cannot see them; each
		// receive must finish within 10 s.
		while (true) {
			var received = socket.ReceiveAsync(buffer, default);
			Assert.True(received.Wait(10000), "no " + command);
			Hashtable m = Encoding.UTF8.GetString(buffer, 0, received.Result.Count).hashtableFromJson();
			if ((string)m["Command"] == command) {
				return m;
			}
		}
	}

	public void Join() => Send(new { Command = "JoinRoom", RoomId = "automatchQueue", Data = new { GridLayout = Grid.DefaultGrid() } });
	public void Confirm() => Send(new { Command = "ConfirmAutomatch" });
	public void Fire(long target, int col, int row) => Act(new { ActionId = 0, FromUserId = Id, ActionType = "FIRE_ACTION", Col = col, Row = row, Target = target });
	public void EndTurn() => Act(new { ActionId = 0, FromUserId = Id, ActionType = "END_TURN_ACTION" });
	void Act(object action) => Send(new { Command = "GameMessage", MatchId, SenderId = Id, ActionData = action });

	public string Action()
	{
		Hashtable a = (Hashtable)Expect("GameMessage")["ActionData"];
		// Keys an action lacks come out empty and Trim drops the trailing spaces, so an end of
		// turn reads just END_TURN_ACTION.
		return $"{a["ActionType"]} {a["Col"]} {a["Row"]} {a["Target"]}".Trim();
	}

	// Pairs a (queued first, so it starts) and b; both confirm.
	public static void StartMatch(Peer a, Peer b)
	{
		// a must see JoinRoomSuccess before b joins, so a is first in the queue; both then wait
		// for AutomatchFound and confirm, and the match id from a's StartMatch goes to both.
		a.Join();
		a.Expect("JoinRoomSuccess");
		b.Join();
		foreach (Peer p in new[] { a, b }) {
			p.Expect("AutomatchFound");
			p.Confirm();
		}
		a.MatchId = b.MatchId = a.Expect("StartMatch")["MatchId"].ToString();
	}

	public void Win(Peer loser)
	{
		// Seventeen shots at the loser's default cells, sent without ending a turn, must end the
		// match; the stats then count one win, read back as the double 1.0.
		foreach ((int col, int row) in BoatCells) {
			Fire(loser.Id, col, row);
		}
		Assert.Equal(1.0, Send(new { Command = "GetPlayerStats" }).Expect("PlayerStats")["Wins"]);
	}
}

public class OnlineTests : HostTest
{
	string Out => output.ToString();
	AlertViewController Alert => Find<AlertViewController>();
	ProfileViewController Profile => Find<ProfileViewController>();

	void Call(params string[] methods) => Run(methods.Select(m => "call " + m).ToArray());

	// Game time passes, and real time (for the network), until done.
	void PlayUntil(Func<bool> done) => WaitFor(() => Run("frames 15") != null && done(), 30);

	void WaitForAlert(string message) => WaitFor(() => Alert.alertPanel.activeSelf && Alert.messageLabel.text == message);

	void WaitForProfile() => WaitFor(() => Profile?.mainLayout.activeSelf == true);

	// Starts the host (as account ID:NAME, if any), opens the online game, calls those
	void Online(ServerProcess server, string account, params string[] methods)
	{
		// Take(2) keeps only the server pair when no account is given, so the host starts without
		// one.
		Start(new[] { "--server", server.Address, "--account", account }.Take(account == null ? 2 : 4).ToArray());
		Call(methods.Prepend("MenuViewController.OnlineGame").ToArray());
	}

	void SignIn(ServerProcess server, string account, string way = "GooglePlayGameServices")
	{
		Online(server, account, "LoginMethodViewController.Login" + way);
		WaitForProfile();
	}

	string Register(string email, string alias)
	{
		// The error label is read right away: the length and empty-field checks answer at once,
		// and an empty label means the request went on to the server.
		Run("type RegisterEmailViewController.emailField " + email, "type RegisterEmailViewController.aliasField " + alias, "call RegisterEmailViewController.Register");
		return Find<RegisterEmailViewController>().errorLabel.text;
	}

	void LogIn(string password) => Run("type LoginEmailViewController.emailField a@b.c", "type LoginEmailViewController.passwordField " + password, "call LoginEmailViewController.Login");

	[Fact]
	public void SignInWithEmail()
	{
		using var server = new ServerProcess();
		Online(server, null, "LoginMethodViewController.LoginEmail", "LoginEmailViewController.OpenRegister");
		// The email of 252 + 4 = 256 characters and the 31-character alias are refused as too
		// long; only the fifth call leaves the label empty.
		Assert.Equal(new[] { "Type an email.", "Email too long.", "Type an alias.", "Alias too long (30 characters at most).", "" }, new[] {
			Register("", "Ann"), Register(new string('a', 252) + "@b.c", "Ann"), Register("a@b.c", ""), Register("a@b.c", new string('a', 31)), Register("a@b.c", "Ann") });
		WaitForAlert("Your password was sent to a@b.c.");
		Call("AlertViewController.Close", "LoginEmailViewController.OpenRegister");
		Register("a@b.c", "Ann");
		// The second registration is refused by the server, so its error arrives later.
		WaitFor(() => Find<RegisterEmailViewController>().errorLabel.text == "This email is already in use.");
		Call("RegisterEmailViewController.Close");
		string password = server.Password("a@b.c");
		LogIn(password);
		WaitForProfile();
		Call("ProfileViewController.Close");
		Assert.NotNull(Find<MenuViewController>());
		Online(server, null); // the next start signs in from the prefs
		WaitForProfile();
		System.IO.File.Delete(prefs); // another device: a wrong password, a new one
		Online(server, null, "LoginMethodViewController.LoginEmail");
		LogIn("wrong");
		WaitForAlert("Wrong email or password.");
		Call("AlertViewController.Close", "LoginEmailViewController.ForgotPassword");
		Run("type ForgotPasswordController.emailField a@b.c", "call ForgotPasswordController.Send");
		WaitForAlert("A new password was sent to a@b.c.");
		Call("AlertViewController.Close");
		// Passing the old password waits for the one the reset printed.
		LogIn(server.Password("a@b.c", password));
		WaitForProfile();
	}

	[Fact]
	public void SignInWithGoogleGameCenterFacebook()
	{
		using var server = new ServerProcess();
		foreach ((string way, string name) in new[] { ("GooglePlayGameServices", "Google Play"), ("GameCenter", "Game Center"), ("Facebook", "Facebook") }) {
			foreach (bool first in new[] { true, false }) {
				SignIn(server, "8:Ann Lee", way);
				// Start makes a new output writer, so Out holds only this run: the first sign-in
				// per service registers, the second does not.
				Assert.Equal(first, Out.Contains("Registering with")); // the first time only
			}
			// Without an account configured, the service sign-in fails and the alert names the
			// service.
			Online(server, null, "LoginMethodViewController.Login" + way);
			WaitForAlert(name + " sign-in failed.");
		}
	}

	[Fact]
	public void ProfileWithoutLivesUntilConnectionLost()
	{
		using var server = new ServerProcess();
		Peer me = new(server, "10", "Bo"), other = new(server, "11", "Cy");
		for (int i = 0; i < 3; i++) {
			Peer.StartMatch(me, other); // takes a life
		}
		SignIn(server, "10:Bo");
		// The three started matches used all 3 lives, so Play shows the no-lives panel until an ad
		// grants an extra life.
		Assert.Equal("Bo Lives: 0/3", Profile.playerNameLabel.text + " " + Profile.livesLabel.text);
		Call("ProfileViewController.Play");
		Assert.True(Profile.noLivesPanel.activeSelf);
		Call("ProfileViewController.WatchAd");
		WaitFor(() => Profile.extraLivesLabel.text == "Extra lives: 1");
		Call("ProfileViewController.Play");
		Assert.Equal("Place your boats.", Find<LayoutViewController>().introLabel.text);
		Call("LayoutViewController.Close");
		WaitForProfile();
		int chunks = 0;
		PlayUntil(() => ++chunks == 40); // 20 s of pings, answered
		Assert.False(Alert.alertPanel.activeSelf);
		server.Dispose();
		Run("frames 460"); // a ping every 3 s; the alert after 4 unanswered
		Assert.Equal("Connection lost.", Alert.messageLabel.text);
		Call("AlertViewController.Close");
		Assert.NotNull(Find<MenuViewController>());
	}

	string[] Rows()
	{
		var list = Find<LeaderboardViewController>().leaderboardList;
		return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponent<LeaderboardCell>()).Select(c => c.rankLabel.text + " " + c.nameLabel.text).ToArray();
	}

	[Fact]
	public void LeaderboardOpensAtMyRankThenPages()
	{
		using var server = new ServerProcess();
		// 25 matches, each won by the first: winners rank 1-25, losers 26-50 (ties by id)
		Peer[] peers = Enumerable.Range(0, 50).Select(i => new Peer(server, "" + i, "P" + i)).ToArray();
		// The even index wins each pair, so P1, loser of the first match, ranks 26; the list opens
		// with ten rows above it, putting it at index 10.
		for (int i = 0; i < peers.Length; i += 2) {
			Peer.StartMatch(peers[i], peers[i + 1]);
			peers[i].Win(peers[i + 1]);
		}
		SignIn(server, "1:P1");
		Call("ProfileViewController.OpenLeaderboard");
		WaitFor(() => Rows().ElementAtOrDefault(10) == "26 P1");
		// Up: the page before on top; down far enough: the page after
		Run("scroll LeaderboardViewController.scrollRect -30");
		WaitFor(() => Rows()[0] == "1 P0");
		Run("scroll LeaderboardViewController.scrollRect 700");
		WaitFor(() => Rows().Last() == "50 P49");
		SignIn(server, "new:Zed"); // unranked: at the top
		Call("ProfileViewController.OpenLeaderboard");
		// An unranked player has no rank to jump to, and the list opens at the top.
		Assert.False(Find<LeaderboardViewController>().myRankButton.interactable);
		WaitFor(() => Rows().FirstOrDefault() == "1 P0");
	}

	[Fact]
	public void ShopListsGoodsAndSendsOwnedOnes()
	{
		using var server = new ServerProcess();
		SignIn(server, "12:Ann");
		Call("ProfileViewController.OpenShop");
		var shop = Find<ShopViewController>();
		Assert.Equal("Small life pack $0.99, Medium life pack $1.99, Big life pack $4.99, Life limit upgrade $2.99, Infinite lives $9.99", string.Join(", ",
			Enumerable.Range(0, 5).Select(i => shop.shopList.GetChild(i).GetComponent<ShopCell>()).Select(c => c.nameLabel.text + " " + c.priceLabel.text)));
		// Never paid, nothing restored: the panel comes back
		foreach (string press in new[] { "click ShopCell.buyButton", "call ShopViewController.RestorePurchases" }) {
			Run(press);
			Assert.True(shop.mainLayout.activeSelf && !shop.processingLayout.activeSelf);
		}
		// The real id is kept so it can be put back once the refusal has come.
		long userId = global::Online.Instance.userId;
		global::Online.Instance.userId = 0; // unknown to the server: it refuses the item, which is sent again once the shop reopens
		StoreInventory.GiveItem(BattleshipAssets.LIFE_PACK_SMALL_PRODUCT_ID, 1);
		WaitForAlert("The purchase could not be processed.");
		global::Online.Instance.userId = userId;
		Call("AlertViewController.Close", "ProfileViewController.OpenShop");
		// Reopening the shop sends the item again; the small pack grants 5 extra lives and its
		// balance returns to 0.
		WaitFor(() => Profile.purchaseDonePanel.activeSelf && Profile.extraLivesLabel.text == "Extra lives: 5");
		Assert.Equal(0, StoreInventory.GetItemBalance(BattleshipAssets.LIFE_PACK_SMALL_PRODUCT_ID));
	}

	[Fact]
	public void OnlineMatchSearchedThenPlayed()
	{
		using var server = new ServerProcess();
		var peer = new Peer(server, "13", "Pan");
		SignIn(server, "14:Ann");
		Call("ProfileViewController.Play", "LayoutViewController.CloseIntro");
		var layout = Find<LayoutViewController>();
		var search = Find<SearchingGameViewController>();
		Call("LayoutViewController.ValidateLayout");
		Assert.True(search.searchingGamePanel.activeSelf);
		WaitFor(() => Out.Contains("JoinRoomSuccess")); // queued; cancelled: the layout is back
		Call("SearchingGameViewController.Cancel");
		WaitFor(() => layout.bottomPanel.activeSelf && !search.searchingGamePanel.activeSelf);
		// The peer queues first; the host's validation pairs with it, and the unconfirmed match
		// ends in an alert.
		peer.Join();
		Call("LayoutViewController.ValidateLayout"); // the host does not confirm in time
		peer.Expect("AutomatchFound");
		peer.Confirm();
		WaitForAlert("You did not confirm the match.");
		Call("AlertViewController.Close");
		WaitFor(() => layout.bottomPanel.activeSelf);
		Call("LayoutViewController.ValidateLayout"); // the peer does not: the host keeps searching
		WaitFor(() => search.confirmButton.interactable);
		Call("SearchingGameViewController.Confirm");
		WaitFor(() => Find<NotificationViewController>().notificationLabel.text == "The other player did not confirm. Searching again.");
		// The peer queues again, both confirm, and the match starts; the peer takes the match id
		// from its StartMatch.
		peer.Join();
		WaitFor(() => search.confirmButton.interactable);
		Call("SearchingGameViewController.Confirm");
		peer.Confirm();
		peer.MatchId = peer.Expect("StartMatch")["MatchId"].ToString();
		WaitFor(() => Find<GameViewController>() != null);
		var view = Find<GameViewController>();
		// Queued first, the host starts: its grid is A, the peer's B (x 20..29)
		for (int i = 0; i < 17; i++) {
			(int col, int row) = Peer.BoatCells[i];
			// Each shot waits for the fire tool and aims at world x 20 + col on B's grid, and the
			// peer must receive it targeted at its own id.
			PlayUntil(() => view.fireTool.enabled);
			Run($"mouse down {20 + col} {row}", $"mouse up {20 + col} {row}", "call FireTool.Fire");
			Assert.Equal($"FIRE_ACTION {col} {row} {peer.Id}", peer.Action());
			// The 17th shot sinks the last boat, so no turn passes after it; after the others the
			// peer sees END_TURN_ACTION, misses at A's columns 1 and 3 and ends its turn.
			if (i < 16) {
				PlayUntil(() => view.Game.GetActivePlayer().PlayerId == peer.Id);
				Assert.Equal("END_TURN_ACTION", peer.Action());
				peer.Fire(view.Game.Players[0].PlayerId, 1 + i / 10 * 2, i % 10); // water: cols 1 and 3
				peer.EndTurn();
			}
		}
		PlayUntil(() => view.gameOverPanel.activeSelf);
		Assert.Equal(16, view.playerAGrid.GridState.Cast<CellState>().Count(s => s == CellState.WATER_SHOT));
		Assert.Equal("Ann wins!", view.winnerLabel.text);
	}

	[Fact]
	public void SocketPolicy()
	{
		using var server = new ServerProcess(policy: true);
		// The host asks the given address for the socket policy, and the server started with the
		// policy option answers.
		Start("--policy", "127.0.0.1");
		WaitFor(() => Out.Contains("Policy received :-) "));
		Start("--policy", "127.0.0.2"); // nothing listens there
		Run("frames 61");
		Assert.Contains("Policy not received! :-(", Out);
	}
}
