/*
 * Reads medal time limits for each stage from a text asset, one comma-separated line per stage,
 * and classifies clear times against them. Start fills the static lines once, and getIndexes must
 * not run before that. Parsed results are cached per stage in a 36-slot array, so stageId must be
 * between 1 and 36.
 */
using UnityEngine;
using System;

public class TimeAttackIndex : MonoBehaviour {
	public static string rawData;
	static string[] lines;

	private static TimeSpan[][] indexCaches = new TimeSpan[36][];

	public static Medal checkMedal(int stageId, TimeSpan time) {
		var indexes = getIndexes(stageId);
		// Limits are inclusive and checked from fastest to slowest: with limits 1:00, 1:30 and
		// 2:00, a time of 1:30 earns SILVER.
		if (time <= indexes[0]) {
			return Medal.GOLD;
		}
		if (time <= indexes[1]) {
			return Medal.SILVER;
		}
		if (time <= indexes[2]) {
			return Medal.BRONZE;
		}
		return Medal.NONE;
	}

	public static TimeSpan[] getIndexes(int stageId) {
		// 1ステージ分のBufferが置いてある場合はそれを使う
		if (indexCaches[stageId-1] != null) {
			return indexCaches[stageId-1];
		}
		string line = lines [stageId - 1];
		var indexes = line.Split (',');
		TimeSpan[] medalIndexes = new TimeSpan[3];
		// 0メダル=ゴールド、1メダル=シルバー、2メダル=ブロンズ
		for (int i=0; i<3; ++i) {
			// Each field has the form min:sec.hundredths, so "1:05.25" parses to 1 min 5 s 250 ms
			// through the multiply by 10.
			var values = indexes [i].Split (':', '.');
			int min = int.Parse (values [0]);
			int sec = int.Parse (values [1]);
			int fragmentSec = int.Parse (values [2]) * 10;
			medalIndexes [i] = new TimeSpan (0, 0, min, sec, fragmentSec);
		}
		// Bufferにおいておく
		indexCaches[stageId-1] = medalIndexes;
		return medalIndexes;
	}

	#region IBView
	public TextAsset textData;
	void Start() {
		// lines is static, so the first instance to start loads it and later instances keep that
		// data.
		if (lines != null) {
			// 既にloadされていたらreturn
			return;
		}
		lines = textData.text.Split ('\n');
	}
	#endregion
}
