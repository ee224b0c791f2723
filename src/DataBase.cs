/*
 * Keeps the player's per-stage records and saves the whole object as one binary file under the
 * app's persistent data path. addStage uses findStageById to turn away duplicate ids. load reads
 * that file through a binder that admits only the database's own types, and it returns a new empty
 * DataBase when anything goes wrong, including a missing file.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[System.Serializable]
public class DataBase {
	static readonly string SavePath = Application.persistentDataPath + "/database.bin";
	public List<StageModel> stages = new List<StageModel>();

	/// <summary>
	/// Returns the last stage, in list order, whose id is greater than the id of the entry before
	/// it, with the first entry compared against 0. For ids 1, 2, 3 that is stage 3; for ids 3, 1,
	/// 2 it is stage 2; for an empty list it is null.
	/// </summary>
	public StageModel getForwardestStageModel() {
		int lastStageId = 0;
		StageModel forwardestStageModel = null;
		foreach (var stage in stages) {
			if (stage.stageId > lastStageId) {
				forwardestStageModel = stage;
			}
			lastStageId = stage.stageId;
		}
		return forwardestStageModel;
	}

	public StageModel findStageById(int stageId) {
		if (stages == null || stages.Count == 0) {
			return null;
		}
		foreach (StageModel model in stages) {
			if (model.stageId == stageId) {
				return model;
			}
		}
		return null;
	}

	public void addStage(StageModel stage) {
		var existStage = findStageById (stage.stageId);
		if (existStage != null) {
			Debug.Log ("Stage#" + stage.stageId + "は既に存在しているので追加しません");
			return;
		}
		stages.Add (stage);
	}

	public static DataBase load() {
		DataBase result = null;
		try {
			using (FileStream fs = new FileStream (SavePath, FileMode.Open, FileAccess.Read)) {
				var bf = new BinaryFormatter ();
				bf.Binder = new DataBaseBinder ();
				// The `as` cast gives null rather than throwing if the root object is not a
				// DataBase.
				result = bf.Deserialize (fs) as DataBase;
			}
		} catch (System.Exception e) {
			Debug.LogError ("ファイルを読み込めませんでした" + e);
			// ファイル読み込み失敗
			return new DataBase ();
		}
		return result;
	}

	public void save() {
		// FileMode.Create replaces any earlier file, so each save writes the full current state.
		using (FileStream fs = new FileStream (SavePath, FileMode.Create, FileAccess.Write)) {
			var bf = new BinaryFormatter ();
			bf.Serialize (fs, this);
		}
	}

	/// <summary>
	/// Used only on load. Any type outside the listed set, or a name that Type.GetType cannot
	/// resolve (which returns null), throws, and load's catch turns that into an empty database.
	/// </summary>
	sealed class DataBaseBinder : SerializationBinder {
		public override System.Type BindToType(string assemblyName, string typeName) {
			var type = System.Type.GetType (typeName + ", " + assemblyName, false);
			if (type == typeof(DataBase) || type == typeof(StageModel) || type == typeof(StageModel[])
				|| type == typeof(List<StageModel>) || type == typeof(Medal)) {
				return type;
			}
			throw new SerializationException ("Unexpected type: " + typeName);
		}
	}
}
