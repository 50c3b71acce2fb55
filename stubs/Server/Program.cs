// Stand-in for the game's server (the host behind Online.ServerIP): the HTTP calls auth/* and
// battleship/*, the websocket realtime/connectWS and a socket-policy listener, everything in memory.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// Settings: --confirm-delay SECONDS (10), --recharge-seconds SECONDS (600), --policy-port PORT (65432, 0: none).
// Passwords are "mailed" by printing "password for <email>: <password>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

WebApplicationBuilder builder = WebApplication.CreateBuilder (args);
builder.Logging.SetMinimumLevel (LogLevel.Warning);
builder.Logging.AddFilter ("Microsoft.Hosting.Lifetime", LogLevel.Information);

double confirmDelay = builder.Configuration.GetValue<double> ("confirm-delay", 10);
double rechargeSeconds = builder.Configuration.GetValue<double> ("recharge-seconds", 600);
int policyPort = builder.Configuration.GetValue<int> ("policy-port", 65432);

WebApplication app = builder.Build ();
GameServer server = new GameServer (confirmDelay, rechargeSeconds);
CancellationToken stopping = app.Lifetime.ApplicationStopping;

app.UseWebSockets ();

//
// auth/*
//

app.MapPost ("/auth/registerWithEmail", async (HttpContext ctx) => {
	IFormCollection form = await Http.Form (ctx.Request);
	string email = form ["email"].ToString ();
	string alias = form ["alias"].ToString ();
	if (email.Length == 0 || alias.Length == 0) {
		return Http.Error (400, "ErrorSavingUser");
	}
	User u = server.RegisterEmail (email, alias);
	if (u == null) {
		return Http.Error (400, "EmailInUse");
	}
	GameServer.MailPassword (email, u.password);
	return Http.Json (new JsonObject ());
});

app.MapPost ("/auth/authenticateWithEmail", async (HttpContext ctx) => {
	IFormCollection form = await Http.Form (ctx.Request);
	User u = server.AuthenticateEmail (form ["email"].ToString (), form ["password"].ToString ());
	return u == null ? Http.Error (401, "WrongEmailOrPassword") : Http.Json (Http.UserAnswer (u));
});

app.MapPost ("/auth/forgotPassword", async (HttpContext ctx) => {
	IFormCollection form = await Http.Form (ctx.Request);
	string email = form ["email"].ToString ();
	string password = server.ResetPassword (email);
	if (password == null) {
		return Http.Error (404, "UnknownEmail");
	}
	GameServer.MailPassword (email, password);
	return Http.Json (new JsonObject ());
});

foreach ((string provider, string idField) in new[] {
	("GameCenter", "gameCenterId"),
	("GooglePlayGameServices", "googlePlayGameServicesId"),
	("Facebook", "facebookId") }) {
	app.MapPost ("/auth/registerWith" + provider, async (HttpContext ctx) => {
		IFormCollection form = await Http.Form (ctx.Request);
		string id = form [idField].ToString ();
		if (id.Length == 0) {
			return Http.Error (400, "ErrorSavingUser");
		}
		User u = server.RegisterProvider (provider, id, form ["alias"].ToString (), form ["password"].ToString ());
		return u == null ? Http.Error (400, "IdInUse") : Http.Json (new JsonObject ());
	});
	app.MapPost ("/auth/authenticateWith" + provider, async (HttpContext ctx) => {
		IFormCollection form = await Http.Form (ctx.Request);
		User u = server.AuthenticateProvider (provider, form [idField].ToString (), form ["password"].ToString ());
		return u == null ? Http.Error (401, "UnknownUser") : Http.Json (Http.UserAnswer (u));
	});
}

//
// battleship/*
//

app.MapGet ("/battleship/leaderboard", (HttpContext ctx) => {
	long userId;
	int start, end;
	long.TryParse (ctx.Request.Query ["userId"].ToString (), out userId);
	if (!int.TryParse (ctx.Request.Query ["start"].ToString (), out start) || !int.TryParse (ctx.Request.Query ["end"].ToString (), out end)) {
		start = end = -1;
	}
	return Http.Json (server.Leaderboard (userId, start, end));
});

app.MapPost ("/battleship/purchaseItem", async (HttpContext ctx) => {
	IFormCollection form = await Http.Form (ctx.Request);
	long userId;
	long.TryParse (form ["userId"].ToString (), out userId);
	string itemId = form ["itemId"].ToString ();
	string error = server.Purchase (userId, itemId);
	if (error.Length > 0) {
		return Http.Error (error == "UnknownUser" ? 404 : 400, error);
	}
	return Http.Json (new JsonObject { ["itemId"] = itemId, ["processed"] = true });
});

app.MapPost ("/battleship/giveFreeLife", async (HttpContext ctx) => {
	IFormCollection form = await Http.Form (ctx.Request);
	long userId;
	long.TryParse (form ["userId"].ToString (), out userId);
	return server.GiveFreeLife (userId) ? Http.Json (new JsonObject ()) : Http.Error (404, "UnknownUser");
});

//
// realtime/connectWS
//

app.Map ("/realtime/connectWS", (RequestDelegate) (async ctx => {
	long userId;
	if (!ctx.WebSockets.IsWebSocketRequest) {
		ctx.Response.StatusCode = 400;
		await ctx.Response.WriteAsync ("NotAWebSocket");
		return;
	}
	if (!long.TryParse (ctx.Request.Query ["userId"].ToString (), out userId) || !server.HasUser (userId)) {
		ctx.Response.StatusCode = 404;
		await ctx.Response.WriteAsync ("UnknownUser");
		return;
	}
	using WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync ();
	Connection c = server.Connect (userId);
	Task sending = Realtime.SendLoop (c, ws);
	try {
		await Realtime.ReceiveLoop (c, ws, server, stopping);
	} catch (Exception) {
		// closed without a handshake, or the server stops
	}
	server.Disconnect (c);
	await sending;
	ws.Abort ();
}));

await app.StartAsync ();

//
// Socket policy
//

if (policyPort > 0) {
	int httpPort = app.Urls.Select (a => new Uri (a.Replace ("*", "localhost").Replace ("+", "localhost")).Port).FirstOrDefault ();
	string policy = "<?xml version=\"1.0\"?><cross-domain-policy><allow-access-from domain=\"*\" to-ports=\""
		+ httpPort + "," + policyPort + "\"/></cross-domain-policy>";
	TcpListener listener = new TcpListener (IPAddress.Loopback, policyPort);
	try {
		listener.Start ();
		Console.WriteLine ("Socket policy on 127.0.0.1:" + policyPort);
		Console.Out.Flush ();
		_ = Policy.AcceptLoop (listener, policy, stopping);
		stopping.Register (listener.Stop);
	} catch (SocketException e) {
		Console.Error.WriteLine ("Socket policy listener not started on port " + policyPort + ": " + e.Message);
	}
}

await app.WaitForShutdownAsync ();

static class Http
{
	public static async Task<IFormCollection> Form (HttpRequest request)
	{
		return request.HasFormContentType ? await request.ReadFormAsync () : FormCollection.Empty;
	}

	public static IResult Json (JsonNode body)
	{
		return Results.Text (body.ToJsonString (), "application/json", Encoding.UTF8, 200);
	}

	public static IResult Error (int status, string text)
	{
		return Results.Text (text, "text/plain", Encoding.UTF8, status);
	}

	public static JsonObject UserAnswer (User u)
	{
		return new JsonObject { ["userId"] = u.id, ["alias"] = u.alias };
	}
}

static class Realtime
{
	/// <summary>Hands every whole text message to the server until the socket closes.</summary>
	public static async Task ReceiveLoop (Connection c, WebSocket ws, GameServer server, CancellationToken stopping)
	{
		byte[] buffer = new byte[8192];
		MemoryStream message = new MemoryStream ();
		while (true) {
			WebSocketReceiveResult r = await ws.ReceiveAsync (new ArraySegment<byte> (buffer), stopping);
			if (r.MessageType == WebSocketMessageType.Close) {
				return;
			}
			message.Write (buffer, 0, r.Count);
			if (!r.EndOfMessage) {
				continue;
			}
			if (r.MessageType == WebSocketMessageType.Text) {
				server.Handle (c, Encoding.UTF8.GetString (message.GetBuffer (), 0, (int) message.Length));
			}
			message.SetLength (0);
		}
	}

	/// <summary>Writes the outbox, each message a whole text message; when it is closed, closes the socket.</summary>
	public static async Task SendLoop (Connection c, WebSocket ws)
	{
		try {
			await foreach (string m in c.outbox.Reader.ReadAllAsync ()) {
				if (ws.State == WebSocketState.Open) {
					await ws.SendAsync (new ArraySegment<byte> (Encoding.UTF8.GetBytes (m)), WebSocketMessageType.Text, true, CancellationToken.None);
				}
			}
			if (ws.State == WebSocketState.Open || ws.State == WebSocketState.CloseReceived) {
				await ws.CloseOutputAsync (WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
			}
		} catch (Exception) {
			// the socket is gone
		}
	}
}

static class Policy
{
	public static async Task AcceptLoop (TcpListener listener, string policy, CancellationToken stopping)
	{
		while (!stopping.IsCancellationRequested) {
			TcpClient client;
			try {
				client = await listener.AcceptTcpClientAsync (stopping);
			} catch (Exception) {
				return;
			}
			_ = Serve (client, policy);
		}
	}

	/// <summary>Reads up to the zero byte; a policy-file-request gets the policy and a zero byte; then closes.</summary>
	private static async Task Serve (TcpClient client, string policy)
	{
		using (client) {
			try {
				NetworkStream stream = client.GetStream ();
				using CancellationTokenSource timeout = new CancellationTokenSource (TimeSpan.FromSeconds (5));
				List<byte> request = new List<byte> ();
				byte[] buffer = new byte[256];
				while (request.Count < 1024 && !request.Contains (0)) {
					int n = await stream.ReadAsync (buffer, 0, buffer.Length, timeout.Token);
					if (n == 0) {
						break;
					}
					request.AddRange (buffer.Take (n));
				}
				if (Encoding.ASCII.GetString (request.ToArray ()).Contains ("<policy-file-request/>")) {
					byte[] answer = Encoding.ASCII.GetBytes (policy + "\0");
					await stream.WriteAsync (answer, 0, answer.Length);
					await stream.FlushAsync ();
				}
				client.Client.Shutdown (SocketShutdown.Both);
			} catch (Exception) {
				// timed out or gone
			}
		}
	}
}
