// Stand-in for the HTTP client library (namespace HTTP: Request, Response, WebSocket): real HTTP and websockets
// through System.Net; answers and messages are handed to the game on the frame loop (Engine.Post), never on a
// network thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
	// Posts to the frame loop, dropping what comes back after an Engine.Reset from work started before it.
	static class FrameLoop
	{
		static int generation;

		static FrameLoop()
		{
			Engine.OnReset += () => Interlocked.Increment(ref generation);
		}

		internal static int Generation {
			get { return Volatile.Read(ref generation); }
		}

		internal static void Post(int since, Action action)
		{
			Engine.Post(() => {
				if (since == Generation) {
					action();
				}
			});
		}
	}

	public class Response
	{
		// 0 when the connection failed.
		public int status;
		public string Text = "";
	}

	public class Request
	{
		static readonly HttpClient client = new HttpClient();

		string method;
		string uri;
		WWWForm form;

		// Null until the answer came.
		public Response response;

		// POST of the form, url-encoded.
		public Request(string uri, WWWForm form)
		{
			method = "POST";
			this.uri = uri;
			this.form = form;
		}

		public Request(string method, string uri)
		{
			this.method = method;
			this.uri = uri;
		}

		public void Send(Action<Request> callback)
		{
			int generation = FrameLoop.Generation;
			Task.Run(async () => {
				Response answer = new Response();
				try {
					using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), uri)) {
						if (form != null) {
							message.Content = new FormUrlEncodedContent(form.fields);
						}
						using (HttpResponseMessage result = await client.SendAsync(message)) {
							answer.status = (int)result.StatusCode;
							answer.Text = await result.Content.ReadAsStringAsync();
						}
					}
				} catch (Exception) {
					answer = new Response();
				}
				FrameLoop.Post(generation, () => {
					response = answer;
					if (callback != null) {
						callback(this);
					}
				});
			});
		}
	}

	public class WebSocket
	{
		public enum CloseEventCode
		{
			CloseEventCodeNormalClosure = 1000
		}

		// The sockets not closed yet: an Engine.Reset closes them, as quitting the game would.
		static readonly List<WebSocket> open = new List<WebSocket>();

		static WebSocket()
		{
			Engine.OnReset += () => {
				foreach (WebSocket socket in open.ToArray()) {
					socket.Close(CloseEventCode.CloseEventCodeNormalClosure, "Reset");
				}
			};
		}

		// Set on the frame loop: isDone once the connection attempt ended, connected while the socket is open.
		public bool isDone;
		public bool connected;

		// Raised on the frame loop for each text message.
		public event Action<string> OnTextMessageRecv;

		ClientWebSocket socket;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		Task sending = Task.CompletedTask;
		bool closed;

		// An http:// url is opened as ws:// (https:// as wss://).
		public void Connect(string url, string protocol)
		{
			if (url.StartsWith("http://")) {
				url = "ws://" + url.Substring("http://".Length);
			} else if (url.StartsWith("https://")) {
				url = "wss://" + url.Substring("https://".Length);
			}
			socket = new ClientWebSocket();
			if (!string.IsNullOrEmpty(protocol)) {
				socket.Options.AddSubProtocol(protocol);
			}
			open.Add(this);
			int generation = FrameLoop.Generation;
			Uri uri = new Uri(url);
			Task.Run(() => Run(uri, generation));
		}

		async Task Run(Uri uri, int generation)
		{
			try {
				await socket.ConnectAsync(uri, cancel.Token);
			} catch (Exception) {
				FrameLoop.Post(generation, () => {
					isDone = true;
					connected = false;
				});
				socket.Dispose();
				return;
			}
			FrameLoop.Post(generation, () => {
				isDone = true;
				connected = !closed;
			});

			byte[] buffer = new byte[8192];
			MemoryStream message = new MemoryStream();
			try {
				while (true) {
					WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel.Token);
					if (result.MessageType == WebSocketMessageType.Close) {
						break;
					}
					message.Write(buffer, 0, result.Count);
					if (result.EndOfMessage) {
						if (result.MessageType == WebSocketMessageType.Text) {
							string text = Encoding.UTF8.GetString(message.ToArray());
							FrameLoop.Post(generation, () => {
								if (!closed && OnTextMessageRecv != null) {
									OnTextMessageRecv(text);
								}
							});
						}
						message.SetLength(0);
					}
				}
			} catch (Exception) {
			}
			// The server went away (or Close was called).
			FrameLoop.Post(generation, () => connected = false);
			socket.Dispose();
		}

		// Dropped when not connected.
		public void Send(string message)
		{
			if (!connected || closed) {
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(message);
			// One send at a time, in order.
			sending = sending.ContinueWith(_ => SendNow(bytes)).Unwrap();
		}

		async Task SendNow(byte[] bytes)
		{
			try {
				await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, cancel.Token);
			} catch (Exception) {
			}
		}

		// No message is delivered after this.
		public void Close(CloseEventCode code, string reason)
		{
			if (closed) {
				return;
			}
			closed = true;
			connected = false;
			open.Remove(this);
			if (socket == null) {
				return;
			}
			sending = sending.ContinueWith(_ => CloseNow(code, reason)).Unwrap();
		}

		async Task CloseNow(CloseEventCode code, string reason)
		{
			try {
				if (socket.State == WebSocketState.Open) {
					using (CancellationTokenSource timeout = new CancellationTokenSource(2000)) {
						await socket.CloseOutputAsync((WebSocketCloseStatus)code, reason, timeout.Token);
					}
				}
			} catch (Exception) {
			}
			// Stops a connection attempt still going on, and the reading once the server had time to answer the close.
			cancel.CancelAfter(socket.State == WebSocketState.Connecting ? 0 : 2000);
		}
	}
}
