/*
 * Sends each analytics event to both Amplitude and Answers with the same name and properties;
 * logReceiveCoin builds an amount and note pair for the receive coin event.
 */
using System.Collections.Generic;
using Fabric.Answers;

/// <summary>
/// 解析サービス(Amplitude, Answers)にイベントを送ります
/// </summary>
public class Tracker {
	public static void track(string eventName, Dictionary<string, object> properties) {
		Amplitude.Instance.logEvent(eventName, properties);
		Answers.LogCustom(eventName, properties);
	}

	public static void logReceiveCoin(int amount, string note) {
		var properties = new Dictionary<string, object>();
		properties.Add("amount", amount);
		properties.Add("note", note);
		track("receive coin", properties);
	}
}
