/*
 * Builds the Hashtable messages that Online.Send turns into JSON, each keyed by a Command string
 * plus that command's fields. All methods are static and the class holds no state, so nothing
 * needs to be set up before calling them.
 */
using System.Collections;
using UnityEngine;

public class MessageFactory : MonoBehaviour
{
		public static Hashtable CreateJoinRoomMessage (string roomId)
		{
				// Delegates with null data, so the Data key is still present but holds null.
				return CreateJoinRoomMessage (roomId, null);
		}

		public static Hashtable CreateJoinRoomMessage (string roomId, Hashtable data)
		{
				Hashtable m = new Hashtable ();
				m.Add ("Command", "JoinRoom");
				m.Add ("RoomId", roomId);
				m.Add ("Data", data);
				return m;
		}

		public static Hashtable CreatePingMessage ()
		{
				Hashtable m = new Hashtable ();
				m.Add ("Command", "Ping");
				return m;
		}

		public static Hashtable CreatePongMessage ()
		{
				Hashtable m = new Hashtable ();
				m.Add ("Command", "Pong");
				return m;
		}

		public static Hashtable CreateConfirmAutomatchMessage ()
		{
				Hashtable m = new Hashtable ();
				m.Add ("Command", "ConfirmAutomatch");
				return m;
		}

		public static Hashtable CreateGetPlayerStatsMessage ()
		{
				Hashtable m = new Hashtable ();
				m.Add ("Command", "GetPlayerStats");
				return m;
		}
    	
		public static Hashtable CreateResynchMessage (string matchId)
		{
				Hashtable m = new Hashtable ();
				m.Add ("Command", "Resynch");
				m.Add ("MatchId", matchId);
				return m;
		}

		public static Hashtable CreateGameMessage (string matchId, long senderId, PlayerAction action)
		{
				Hashtable m = new Hashtable ();
				m.Add ("Command", "GameMessage");
				m.Add ("MatchId", matchId);
				m.Add ("SenderId", senderId);
				// The action is stored as whatever its SaveState returns, not as the action object
				// itself.
				m.Add ("ActionData", action.SaveState ());
				return m;
		}

}
