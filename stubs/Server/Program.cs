// Stand-in for the game's server (the host behind Online.ServerIP): the HTTP calls auth/* and
// battleship/*, the websocket realtime/connectWS and a socket-policy listener, everything in memory.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// Settings: --confirm-delay SECONDS (10), --recharge-seconds SECONDS (600), --policy-port PORT (65432, 0: none).
// Passwords are "mailed" by printing "password for <email>: <password>".
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

WebApplicationBuilder builder = WebApplication.CreateBuilder (args);
builder.Logging.SetMinimumLevel (LogLevel.Warning);
builder.Logging.AddFilter ("Microsoft.Hosting.Lifetime", LogLevel.Information);
int policyPort = builder.Configuration.GetValue<int> ("policy-port", 65432);
GameServer server = new GameServer {
	confirmDelay = builder.Configuration.GetValue<double> ("confirm-delay", 10),
	rechargeSeconds = builder.Configuration.GetValue<double> ("recharge-seconds", 600),
};
WebApplication app = builder.Build ();
app.UseWebSockets ();

// A form POST answered under the server's lock.
void Post (string path, Func<IFormCollection, IResult> answer)
{
	app.MapPost (path, async (HttpRequest request) => {
		IFormCollection form = await request.ReadFormAsync ();
		lock (server) {
			return answer (form);
		}
	});
}

IResult Authenticated (User u, string password) => u != null && u.password == password
	? Results.Json (new { userId = u.id, u.alias }) : Results.Text ("WrongLogin", statusCode: 401);

Post ("/auth/registerWithEmail", f => {
	if (server.Find (f ["email"]) != null) {
		return Results.Text ("EmailInUse", statusCode: 400);
	}
	server.MailPassword (server.AddUser (f ["email"], f ["alias"], null));
	return Results.Json (new { });
});

Post ("/auth/authenticateWithEmail", f => Authenticated (server.Find (f ["email"]), f ["password"]));

Post ("/auth/forgotPassword", f => {
	User u = server.Find (f ["email"]);
	if (u == null) {
		return Results.Text ("UnknownEmail", statusCode: 404);
	}
	server.MailPassword (u);
	return Results.Json (new { });
});

foreach (string provider in new[] { "GameCenter", "GooglePlayGameServices", "Facebook" }) {
	string idField = char.ToLower (provider [0]) + provider [1..] + "Id";	// gameCenterId, ...
	Post ("/auth/registerWith" + provider, f => {
		server.AddUser (provider + ":" + f [idField], f ["alias"], f ["password"]);
		return Results.Json (new { });
	});
	Post ("/auth/authenticateWith" + provider, f => Authenticated (server.Find (provider + ":" + f [idField]), f ["password"]));
}

app.MapGet ("/battleship/leaderboard", (long userId, int? start, int? end) => {
	lock (server) {
		return Results.Json (server.Leaderboard (userId, start, end));
	}
});

Post ("/battleship/purchaseItem", f => {
	server.Purchase (server.Get (f ["userId"]), f ["itemId"]);
	return Results.Json (new { itemId = (string) f ["itemId"], processed = true });
});

Post ("/battleship/giveFreeLife", f => {
	server.GiveFreeLife (server.Get (f ["userId"]));
	return Results.Json (new { });
});

app.Map ("/realtime/connectWS", async (HttpContext ctx, string userId) => {
	using WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync ();
	User u;
	lock (server) {
		u = server.Get (userId);
		server.Connect (u, ws);
	}
	try {
		byte[] buffer = new byte[8192];
		MemoryStream message = new MemoryStream ();
		WebSocketReceiveResult r;
		while ((r = await ws.ReceiveAsync (buffer, app.Lifetime.ApplicationStopping)).MessageType != WebSocketMessageType.Close) {
			message.Write (buffer, 0, r.Count);
			if (r.EndOfMessage) {
				lock (server) {
					server.Handle (u, Encoding.UTF8.GetString (message.ToArray ()));
				}
				message.SetLength (0);
			}
		}
	} catch (Exception) {
		// closed without a handshake, or the server stops
	}
	lock (server) {
		server.Disconnect (u, ws);
	}
});

await app.StartAsync ();

// Socket policy: "<policy-file-request/>\0" gets the policy for the HTTP and policy ports, then "\0".
if (policyPort > 0) {
	string policy = "<?xml version=\"1.0\"?><cross-domain-policy><allow-access-from domain=\"*\" to-ports=\""
		+ new Uri (app.Urls.First ()).Port + "," + policyPort + "\"/></cross-domain-policy>\0";
	TcpListener listener = new TcpListener (IPAddress.Loopback, policyPort);
	try {
		listener.Start ();
		Console.WriteLine ("Socket policy on 127.0.0.1:" + policyPort);
		_ = Task.Run (async () => {
			while (true) {
				_ = ServePolicy (await listener.AcceptTcpClientAsync (), policy);
			}
		});
	} catch (SocketException e) {
		Console.Error.WriteLine ("Socket policy listener not started on port " + policyPort + ": " + e.Message);
	}
}

await app.WaitForShutdownAsync ();

static async Task ServePolicy (TcpClient client, string policy)
{
	using (client) {
		NetworkStream stream = client.GetStream ();
		byte[] buffer = new byte[256];
		string request = "";
		int n;
		while (!request.Contains ('\0') && (n = await stream.ReadAsync (buffer)) > 0) {
			request += Encoding.ASCII.GetString (buffer, 0, n);
		}
		if (request.Contains ("<policy-file-request/>")) {
			await stream.WriteAsync (Encoding.ASCII.GetBytes (policy));
		}
	}
}
