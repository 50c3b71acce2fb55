/*
 * Holds one websocket to the server for the current user and queues each received text message,
 * which callers drain in arrival order through GetMessage. Connect closes any existing socket
 * before opening a new one, and Send serializes a Hashtable to JSON. These methods use the static
 * instance field rather than this object, so Instance must have been read first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Online : MonoBehaviour
{
		public const float PING_TIME = 3f;
		public const string NO_MANS_LAND_ID = "nomansland";
		public const string AUTOMATCH_QUEUE_ID = "automatchQueue";

		public static string ServerIP;

		private static Online instance;

		public long userId;
		public string alias;
		public HTTP.WebSocket websocket;

		public bool permitReconnect = true;

		private List<string> buffer = new List<string> ();

		public static Online Instance {
				get {
						if (instance == null) {
								instance = FindObjectOfType<Online> ();
								if (instance == null) {
										GameObject go = new GameObject ("Online", typeof (Online));
										DontDestroyOnLoad (go);
										instance = go.GetComponent<Online> ();
								}
						}
						return instance;
				}
		}

		public static string GetURL (string relativePath)
		{
				return "http://" + ServerIP + "/" + relativePath;
		}

		public void Connect ()
		{
				Disconnect ();
				instance.websocket = new HTTP.WebSocket ();
				instance.websocket.OnTextMessageRecv += HandleWebsocketOnTextMessageRecv;
				// When reconnecting is not permitted, no connection is made; the new socket is
				// marked done and unconnected so callers checking it see a finished, failed
				// attempt.
				if (permitReconnect) {
						instance.websocket.Connect (GetURL ("realtime/connectWS?userId=" + userId), null);
				} else {
						instance.websocket.isDone = true;
						instance.websocket.connected = false;
				}
		}

		public void Disconnect ()
		{
				if (instance.websocket != null) {
						Debug.Log ("websocket closed");
						instance.websocket.Close (HTTP.WebSocket.CloseEventCode.CloseEventCodeNormalClosure, "Disconnect");
						instance.websocket.OnTextMessageRecv -= HandleWebsocketOnTextMessageRecv;
						instance.websocket = null;
				}
		}

		void HandleWebsocketOnTextMessageRecv (string message)
		{
				buffer.Add (message);
		}

		public string GetMessage ()
		{
				// Returns null when the queue is empty.
				if (buffer == null || buffer.Count == 0) {
						return null;
				}

				string m = buffer [0];
				buffer.RemoveAt (0);
				return m;
		}

		public void Send (Hashtable data)
		{
				// Messages sent while there is no socket are dropped silently.
				if (instance.websocket != null) {
						string message = data.toJson ();
						Debug.Log (message);
						instance.websocket.Send (message);
				}
		}
}
