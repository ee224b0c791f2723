// Stand-in for UnityEngine.Social (Game Center / Google Play Games): no game service here, so sign-in and score reports answer false.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {

public interface ILocalUser {
	void Authenticate(Action<bool> callback);
}
}

namespace UnityEngine {

public static class Social {
	static readonly ILocalUser user = new LocalUser();

	public static ILocalUser localUser { get { return user; } }

	public static void ReportScore(long score, string board, Action<bool> callback) {
		Debug.Log("Social: no game service, score " + score + " for " + board + " not reported");
		if (callback != null) callback(false);
	}

	sealed class LocalUser : ILocalUser {
		public void Authenticate(Action<bool> callback) {
			Debug.Log("Social: no game service, sign-in failed");
			if (callback != null) callback(false);
		}
	}
}
}
