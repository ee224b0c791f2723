/*
 * Maps a Parse "_User" subclass with typed properties that read and write the named server fields
 * through GetProperty and SetProperty. These include the locale, the reached stage, position, line
 * and progress, and a Facebook id. Each getter and setter uses the same key string as the
 * property's ParseFieldName attribute, so the two must stay in step.
 */
using Parse;
using UnityEngine;

[ParseClassName("_User")]
public class RemoteUser : ParseUser {
	[ParseFieldName("locale")]
	public string locale  {
		get { return GetProperty<string>("locale"); }
		set { SetProperty<string>(value, "locale"); }
	}

	/// <summary>
	/// Integer progress fields are stored as plain ints; reachedProgress is a float.
	/// </summary>
	[ParseFieldName("reachedStage")]
	public int reachedStage {
		get { return GetProperty<int>("reachedStage"); }
		set { SetProperty<int>(value, "reachedStage"); }
	}

	[ParseFieldName("reachedPosition")]
	public int reachedPosition {
		get { return GetProperty<int>("reachedPosition"); }
		set { SetProperty<int>(value, "reachedPosition"); }
	}

	[ParseFieldName("reachedLine")]
	public int reachedLine {
		get { return GetProperty<int>("reachedLine"); }
		set { SetProperty<int>(value, "reachedLine"); }
	}

	[ParseFieldName("reachedProgress")]
	public float reachedProgress {
		get { return GetProperty<float>("reachedProgress"); }
		set { SetProperty<float>(value, "reachedProgress"); }
	}
	
	[ParseFieldName("facebookId")]
	public string facebookId {
		get { return GetProperty<string>("facebookId"); }
		set { SetProperty<string>(value, "facebookId"); }
	}
}
