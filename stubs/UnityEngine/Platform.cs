// Stand-in for the Unity engine's platform services: Social, WWWForm, TouchScreenKeyboard, Security (socket policy).
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }
		string userName { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		// The default platform: nobody is signed in and signing in fails.
		class LocalPlatform : ISocialPlatform, ILocalUser
		{
			public ILocalUser localUser { get { return this; } }
			public string id { get { return ""; } }
			public string userName { get { return ""; } }
			public bool authenticated { get { return false; } }

			/// <summary>
			/// Unity's own local platform signs in a dummy user and reports success; here the
			/// callback always gets false.
			/// </summary>
			public void Authenticate(Action<bool> callback)
			{
				Engine.Post(() => callback(false));
			}
		}

		static Social()
		{
			Engine.OnReset += () => Active = new LocalPlatform();
		}

		public static ISocialPlatform Active = new LocalPlatform();

		public static ILocalUser localUser {
			get { return Active.localUser; }
		}
	}

	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	public enum TouchScreenKeyboardType
	{
		Default = 0,
		EmailAddress = 7
	}

	public class TouchScreenKeyboard
	{
		// The keyboard on screen, until the host types into it.
		internal static TouchScreenKeyboard opened;

		static TouchScreenKeyboard()
		{
			Engine.OnReset += () => opened = null;
		}

		public string text;
		public bool done;

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			// The keyboard type, autocorrection, multiline, secure and alert arguments are ignored
			// here, though Unity uses them to set up the keyboard; the placeholder is only logged.
			opened = new TouchScreenKeyboard { text = text };
			Engine.Log("keyboard: " + textPlaceholder);
			return opened;
		}

		internal static bool Finish(string text)
		{
			if (opened == null) {
				return false;
			}
			opened.text = text;
			opened.done = true;
			opened = null;
			return true;
		}
	}

	public static class Security
	{
		// A real exchange with a socket policy server; blocks for at most timeout ms, as Unity does.
		public static bool PrefetchSocketPolicy(string ip, int atPort, int timeout)
		{
			try {
				using (CancellationTokenSource cts = new CancellationTokenSource(timeout))
				using (TcpClient client = new TcpClient()) {
					client.ConnectAsync(ip, atPort, cts.Token).AsTask().GetAwaiter().GetResult();
					NetworkStream stream = client.GetStream();
					byte[] request = Encoding.ASCII.GetBytes("<policy-file-request/>\0");
					stream.WriteAsync(request, 0, request.Length, cts.Token).GetAwaiter().GetResult();
					StringBuilder answer = new StringBuilder();
					byte[] buffer = new byte[1024];
					while (true) {
						int n = stream.ReadAsync(buffer, 0, buffer.Length, cts.Token).GetAwaiter().GetResult();
						if (n == 0) {
							break;
						}
						answer.Append(Encoding.UTF8.GetString(buffer, 0, n));
						if (Array.IndexOf(buffer, (byte)0, 0, n) >= 0) {
							break;
						}
					}
					return answer.ToString().Contains("<cross-domain-policy");
				}
			} catch (Exception) {
				return false;
			}
		}
	}
}
