// Stand-in for the Amplitude and Fabric (Answers, Crashlytics) analytics SDKs: nothing is sent anywhere; each call logs what it is given.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Amplitude {
	static Amplitude instance;

	// The SDK writes its own log only with logging on.
	public bool logging;

	Amplitude() {}

	public static Amplitude Instance { get { return instance ?? (instance = new Amplitude()); } }

	/// <summary>
	/// This stub only logs the call, and only with logging on; no session starts, unlike the real
	/// SDK, whose init begins tracking sessions.
	/// </summary>
	public void init(string apiKey) { log("init " + apiKey); }

	public void setUserProperty(string property, int value) { log("user property " + property + " = " + value); }

	public void setUserProperty(string property, string value) { log("user property " + property + " = " + value); }

	public void setUserProperties(IDictionary<string, object> properties) { log("user properties " + AnalyticsText.Of(properties)); }

	public void logEvent(string evt, IDictionary<string, object> properties = null) { log("event " + evt + " " + AnalyticsText.Of(properties)); }

	void log(string text) {
		if (logging) Debug.Log("Amplitude: " + text);
	}
}

static class AnalyticsText {
	public static string Of<T>(IEnumerable<KeyValuePair<string, T>> d) {
		return d == null ? "{}" : "{" + string.Join(", ", d.Select(kv => kv.Key + "=" + kv.Value)) + "}";
	}
}

namespace Fabric.Answers {

public static class Answers {
	public static void LogLogin(string method = null, bool? success = null, Dictionary<string, object> customAttributes = null) {
		Debug.Log("Answers: login " + method + " success=" + success + " " + AnalyticsText.Of(customAttributes));
	}

	public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null) {
		Debug.Log("Answers: " + eventName + " " + AnalyticsText.Of(customAttributes));
	}

	public static void LogLevelStart(string level = null, Dictionary<string, object> customAttributes = null) {
		Debug.Log("Answers: level start " + level + " " + AnalyticsText.Of(customAttributes));
	}
}
}

namespace Fabric.Crashlytics {

public static class Crashlytics {
	public static void Log(string msg) { Debug.Log("Crashlytics: " + msg); }
}
}
