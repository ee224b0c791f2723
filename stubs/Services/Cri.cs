// Stand-in for the CRI ADX2 sound middleware (no sound device here): a played cue is logged, and
// the latency estimator finishes at once with a latency of 0 ms.
using UnityEngine;

public class CriAtomSource : MonoBehaviour {
	public void Play(string cueName) {
		Debug.Log("CriAtomSource: play " + cueName);
	}
}

public static class CriAtomExLatencyEstimator {
	public enum Status { Stop, Done }

	public struct EstimatorInfo {
		public Status status;
		public uint estimated_latency;
	}

	static bool initialized;

	public static void InitializeModule() { initialized = true; }

	// Done from the first ask after InitializeModule: there is no device to measure.
	public static EstimatorInfo GetCurrentInfo() {
		return new EstimatorInfo { status = initialized ? Status.Done : Status.Stop, estimated_latency = 0 };
	}

	public static void FinalizeModule() { initialized = false; }
}
