// Stand-in for the Facebook SDK for Unity (no Facebook here): sign-in and the Graph queries the game makes.
//
// The account is the JSON file that the environment variable FACEBOOK_ACCOUNT names:
//   {"id": "f0", "name": "Me", "friends": [{"id": "f1", "name": "Friend"}]}
// With it a login succeeds with a generated token; without the variable or the file a login is
// cancelled. FB.API answers "/me" and "/me/friends" from it while logged in. As the SDK keeps its
// token across launches, FB.Init finds the user logged in again when the signed-in Parse user is
// linked to Facebook and the account file is there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Parse;
using UnityEngine;

namespace Facebook.Unity {

public delegate void InitDelegate();

public delegate void HideUnityDelegate(bool isUnityShown);

public delegate void FacebookDelegate<T>(T result) where T : IResult;

public enum HttpMethod { GET }

public interface IResult {
	string Error { get; }
	bool Cancelled { get; }
	string RawResult { get; }
}

public interface ILoginResult : IResult {}

public interface IGraphResult : IResult {}

public class AccessToken {
	internal AccessToken(string tokenString, string userId, DateTime expirationTime) {
		TokenString = tokenString;
		UserId = userId;
		ExpirationTime = expirationTime;
	}

	public static AccessToken CurrentAccessToken { get; internal set; }

	public string TokenString { get; private set; }
	public string UserId { get; private set; }
	public DateTime ExpirationTime { get; private set; }
}

public static class FB {
	public static bool IsInitialized { get; private set; }

	public static bool IsLoggedIn {
		get { return AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.UtcNow; }
	}

	public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null) {
		IsInitialized = true;
		var auth = ParseFacebookUtils.Facebook(ParseUser.CurrentUser);
		if (Account.Load() != null && auth != null) {
			// The token the SDK kept from an earlier login, as the Parse user holds it too.
			AccessToken.CurrentAccessToken = new AccessToken(Entry(auth, "access_token"), Entry(auth, "id"), Expiration(Entry(auth, "expiration_date")));
		}
		Debug.Log("Facebook: initialized, " + (IsLoggedIn ? "logged in as " + AccessToken.CurrentAccessToken.UserId : "not logged in"));
		if (onInitComplete != null) onInitComplete();
	}

	public static void ActivateApp() { Debug.Log("Facebook: app activation logged"); }

	public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
		var account = Account.Load();
		Result result;
		if (account == null) {
			Debug.Log("Facebook: no account (FACEBOOK_ACCOUNT), the login is cancelled");
			result = new Result("LoginResult", null, true, "{\"cancelled\":true}");
		} else {
			var token = new AccessToken("EAA" + Guid.NewGuid().ToString("N"), account.id, DateTime.UtcNow.AddDays(60));
			AccessToken.CurrentAccessToken = token;
			var raw = new JsonObject {
				["access_token"] = token.TokenString, ["user_id"] = token.UserId,
				["expiration_timestamp"] = new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds(),
				["granted_permissions"] = new JsonArray((permissions ?? Enumerable.Empty<string>()).Select(p => (JsonNode)p).ToArray())
			};
			Debug.Log("Facebook: logged in as " + account.id + " (" + account.name + ")");
			result = new Result("LoginResult", null, false, raw.ToJsonString());
		}
		if (callback != null) callback(result);
	}

	public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null) {
		// The path without its query string (such as "?access_token=...").
		var path = (query ?? "").Split('?')[0].Trim('/');
		var account = Account.Load();
		JsonNode answer = null;
		string error = null;
		if (account == null || !IsLoggedIn) {
			error = "An active access token must be used to query information about the current user.";
		} else if (method == HttpMethod.GET && path == "me") {
			answer = new JsonObject { ["id"] = account.id, ["name"] = account.name };
		} else if (method == HttpMethod.GET && path == "me/friends") {
			var data = new JsonArray(account.friends.Select(f => (JsonNode)new JsonObject { ["id"] = f.id, ["name"] = f.name }).ToArray());
			answer = new JsonObject { ["data"] = data };
		} else {
			error = "Unsupported " + method + " request: " + path;
		}
		if (error != null) {
			answer = new JsonObject { ["error"] = new JsonObject { ["message"] = error, ["type"] = "OAuthException", ["code"] = 2500 } };
		}
		Debug.Log("Facebook: API " + method + " /" + path + (error != null ? " failed: " + error : ""));
		if (callback != null) callback(new Result("GraphResult", error, false, answer.ToJsonString()));
	}

	static string Entry(IDictionary<string, object> d, string key) {
		object v;
		return d.TryGetValue(key, out v) ? v as string : null;
	}

	static DateTime Expiration(string text) {
		DateTime d;
		if (text != null && DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture,
			System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out d)) return d;
		return DateTime.UtcNow.AddDays(60);
	}

	sealed class Result : ILoginResult, IGraphResult {
		readonly string kind;

		public Result(string kind, string error, bool cancelled, string rawResult) {
			this.kind = kind;
			Error = error;
			Cancelled = cancelled;
			RawResult = rawResult;
		}

		public string Error { get; private set; }
		public bool Cancelled { get; private set; }
		public string RawResult { get; private set; }

		public override string ToString() {
			return string.Format("[{0}] Error: {1}, Cancelled: {2}, RawResult: {3}", kind, Error ?? "null", Cancelled, RawResult);
		}
	}

	// The account file, read at each use.
	sealed class Account {
		public string id, name;
		public List<Account> friends = new List<Account>();

		public static Account Load() {
			var path = Environment.GetEnvironmentVariable("FACEBOOK_ACCOUNT");
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
			try {
				return From(JsonNode.Parse(File.ReadAllText(path)));
			} catch (Exception e) {
				Debug.LogError("Facebook: the account file " + path + " is not readable: " + e.Message);
				return null;
			}
		}

		static Account From(JsonNode n) {
			var a = new Account { id = (string)n["id"], name = (string)n["name"] };
			var friends = n["friends"] as JsonArray;
			if (friends != null) a.friends.AddRange(friends.Select(From));
			return a;
		}
	}
}
}
