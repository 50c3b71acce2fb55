// Stand-in for the Facebook SDK (FB, FBResult, Facebook.HttpMethod): signs in as the account set on the host
// (Engine.AccountId / Engine.AccountName) and answers "/me" with that account's names. Answers come the next frame.
using System;
using System.Collections;
using UnityEngine;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}
}

public class FBResult
{
	public string Text;
	// Null on success.
	public string Error;
}

public static class FB
{
	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get; private set; } = "";
	static string userName;

	static FB()
	{
		Engine.OnReset += () => {
			IsInitialized = false;
			IsLoggedIn = false;
			UserId = "";
			userName = null;
		};
	}

	public static void Init(Action onInitComplete)
	{
		IsInitialized = true;
		if (onInitComplete != null) {
			onInitComplete();
		}
	}

	// Fails with an Error when the host set no account.
	public static void Login(string scope, Action<FBResult> callback)
	{
		FBResult result = new FBResult();
		if (Engine.AccountId == null) {
			result.Error = "No Facebook account";
		} else {
			IsLoggedIn = true;
			UserId = Engine.AccountId;
			userName = Engine.AccountName ?? Engine.AccountId;
			result.Text = "{}";
		}
		Answer(callback, result);
	}

	// Knows "/me?fields=first_name,last_name": the first word of the name, then the rest.
	public static void API(string query, Facebook.HttpMethod method, Action<FBResult> callback)
	{
		FBResult result = new FBResult();
		if (!IsLoggedIn) {
			result.Error = "Not logged in";
		} else if (query == "/me?fields=first_name,last_name") {
			string[] names = userName.Split(new char[] { ' ' }, 2);
			Hashtable me = new Hashtable();
			me["first_name"] = names[0];
			me["last_name"] = names.Length > 1 ? names[1] : "";
			result.Text = MiniJSON.jsonEncode(me);
		} else {
			result.Error = "Unsupported query " + query;
		}
		Answer(callback, result);
	}

	static void Answer(Action<FBResult> callback, FBResult result)
	{
		if (callback != null) {
			Engine.Post(() => callback(result));
		}
	}
}
