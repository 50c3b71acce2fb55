// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): Activate() makes it Social.Active; its local user
// signs in as the account set on the host (Engine.AccountId / Engine.AccountName), or fails when none is set.
// Sign-in answers come the next frame.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		class LocalUser : ILocalUser
		{
			public string id { get; private set; } = "";
			public string userName { get; private set; } = "";
			public bool authenticated { get; private set; }

			public void Authenticate(Action<bool> callback)
			{
				if (Engine.AccountId != null) {
					id = Engine.AccountId;
					userName = Engine.AccountName ?? Engine.AccountId;
					authenticated = true;
				}
				bool success = authenticated;
				Engine.Post(() => callback(success));
			}
		}

		// One platform (and so one signed-in user) until Engine.Reset.
		static PlayGamesPlatform instance;

		static PlayGamesPlatform()
		{
			Engine.OnReset += () => instance = null;
		}

		readonly LocalUser user = new LocalUser();

		public ILocalUser localUser {
			get { return user; }
		}

		public static PlayGamesPlatform Activate()
		{
			if (instance == null) {
				instance = new PlayGamesPlatform();
			}
			Social.Active = instance;
			return instance;
		}
	}
}
