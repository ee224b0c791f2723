// Stand-in for the Parse SDK and its server (neither can be had here): a small client and server in one.
//
// The server's objects, the signed-in user and this device's installation live in ONE file,
// parse.json in Application.persistentDataPath. It is read at first use and rewritten on each
// save, so a second launch finds the same user, and a run can be given friends or stage
// statistics by writing the file before the start:
//   {
//     "currentUser": "u1",            (objectId of the signed-in _User, or null)
//     "currentInstallation": "i1",    (objectId of this device's _Installation, or null)
//     "objects": [
//       {"className": "_User", "objectId": "u1", "createdAt": "2026-01-01T00:00:00.000Z",
//        "updatedAt": "2026-01-01T00:00:00.000Z", "username": "u1name", "facebookId": "f1",
//        "reachedStage": 1, "reachedPosition": 10, "reachedLine": 1,
//        "authData": {"facebook": {"id": "f1", "access_token": "t1", "expiration_date": "2030-01-01T00:00:00.000Z"}}},
//       {"className": "StageStatics", "objectId": "s1", "createdAt": "2026-01-01T00:00:00.000Z", "stage1": 0.42}
//     ]
//   }
// An object's fields stand at its top level beside className, objectId, createdAt and updatedAt.
// A field holding an object is a pointer {"__type": "Pointer", "className": "_User", "objectId": "u1"},
// a date is {"__type": "Date", "iso": "..."}. Objects without objectId or times in a hand-written
// file get them at load (and the file is written back). Without network
// (Application.internetReachability) every call to the server fails with ConnectionFailed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse {

[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public sealed class ParseClassNameAttribute : Attribute {
	public ParseClassNameAttribute(string className) { ClassName = className; }
	public string ClassName { get; private set; }
}

[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public sealed class ParseFieldNameAttribute : Attribute {
	public ParseFieldNameAttribute(string fieldName) { FieldName = fieldName; }
	public string FieldName { get; private set; }
}

public static class ParseClient {
	public struct Configuration {
		public string ApplicationId { get; set; }
		public string WindowsKey { get; set; }
		public string Server { get; set; }
	}

	// A struct, so it can be read (with empty fields) before Initialize, as Utils does.
	public static Configuration CurrentConfiguration { get; private set; }

	public static void Initialize(Configuration configuration) {
		CurrentConfiguration = configuration;
		Debug.Log("Parse: initialized (" + configuration.Server + "), data in " + Store.FilePath);
	}
}

public class ParseException : Exception {
	public enum ErrorCode {
		OtherCause = -1,
		ConnectionFailed = 100,
		UsernameMissing = 200,
		PasswordMissing = 201,
		UsernameTaken = 202,
		AccountAlreadyLinked = 208
	}

	public ParseException(ErrorCode code, string message, Exception cause = null) : base(message, cause) {
		Code = code;
	}

	public ErrorCode Code { get; private set; }
}

public static class ParseExtensions {
	// Tasks here are complete when returned; a ContinueWith made on the engine's main thread
	// (TaskScheduler.Current) runs there, so the task itself keeps the promise.
	public static Task OnMainThread(this Task task) { return task; }
	public static Task<T> OnMainThread<T>(this Task<T> task) { return task; }
}

public class ParseObject {
	internal Store.State state;

	protected ParseObject() { state = new Store.State { className = Store.ClassNameOf(GetType()) }; }

	public ParseObject(string className) { state = new Store.State { className = className }; }

	public static ParseObject Create(string className) {
		return Store.Materialise(new Store.State { className = className });
	}

	public static void RegisterSubclass<T>() where T : ParseObject, new() { Store.Register(typeof(T)); }

	public static ParseQuery<ParseObject> GetQuery(string className) { return new ParseQuery<ParseObject>(className); }

	public static Task SaveAllAsync<T>(IEnumerable<T> objects) where T : ParseObject {
		var error = Store.Unreachable();
		if (error != null) return Task.FromException(error);
		foreach (var o in objects) Store.Save(o);
		return Task.CompletedTask;
	}

	public string ClassName { get { return state.className; } }
	public string ObjectId { get { return state.objectId; } }
	public DateTime? UpdatedAt { get { return state.updatedAt; } }

	public object this[string key] {
		set {
			state.values[key] = value;
			state.dirty.Add(key);
		}
	}

	public bool ContainsKey(string key) { return state.values.ContainsKey(key); }

	public T Get<T>(string key) {
		object v;
		if (!state.values.TryGetValue(key, out v)) throw new KeyNotFoundException("Key " + key + " not found in " + state.className);
		return (T)Store.To(v, typeof(T));
	}

	// The property's [ParseFieldName] names the field; without one the name is the field.
	protected T GetProperty<T>([CallerMemberName] string propertyName = null) {
		return Read<T>(Store.FieldFor(GetType(), propertyName));
	}

	protected void SetProperty<T>(T value, [CallerMemberName] string propertyName = null) {
		this[Store.FieldFor(GetType(), propertyName)] = value;
	}

	// Default when missing or not convertible, as Parse's TryGetValue.
	internal T Read<T>(string field) {
		object v;
		if (!state.values.TryGetValue(field, out v)) return default(T);
		try {
			return (T)Store.To(v, typeof(T));
		} catch (InvalidCastException) {
			return default(T);
		}
	}

	public Task SaveAsync() {
		var error = Store.Unreachable();
		if (error != null) return Task.FromException(error);
		Store.Save(this);
		return Task.CompletedTask;
	}

	internal virtual void OnSaving() {}
}

[ParseClassName("_User")]
public class ParseUser : ParseObject {
	public string Username { get { return Read<string>("username"); } set { this["username"] = value; } }

	// Only sign-up reads it; it is neither stored nor given back, as a Parse server keeps only a hash.
	public string Password { internal get; set; }

	public static ParseUser CurrentUser { get { return Store.CurrentUser(); } }

	public Task SignUpAsync() {
		var error = Store.Unreachable();
		if (error == null && string.IsNullOrEmpty(Username)) error = new ParseException(ParseException.ErrorCode.UsernameMissing, "Cannot sign up user with an empty name.");
		if (error == null && string.IsNullOrEmpty(Password)) error = new ParseException(ParseException.ErrorCode.PasswordMissing, "Cannot sign up user with an empty password.");
		if (error == null && ObjectId != null) error = new ParseException(ParseException.ErrorCode.OtherCause, "Cannot sign up a user that already exists.");
		if (error == null && Store.Users().Any(r => Store.Field(r, "username") as string == Username)) {
			error = new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
		}
		if (error != null) return Task.FromException(error);
		Store.Save(this);
		Store.SetCurrentUser(this);
		return Task.CompletedTask;
	}
}

[ParseClassName("_Installation")]
public class ParseInstallation : ParseObject {
	public static ParseInstallation CurrentInstallation { get { return Store.CurrentInstallation(); } }

	public string AppName { get { return Read<string>("appName"); } }
	public string AppVersion { get { return Read<string>("appVersion"); } }
	public string AppIdentifier { get { return Read<string>("appIdentifier"); } }

	// As the SDK does, each save brings the app's name, version and identifier up to date.
	internal override void OnSaving() {
		setIfDifferent("appName", Application.productName);
		setIfDifferent("appVersion", Application.version);
		setIfDifferent("appIdentifier", Application.identifier);
	}

	void setIfDifferent(string key, string value) {
		if (Read<string>(key) != value) this[key] = value;
	}
}

public class ParseQuery<T> where T : ParseObject {
	readonly string className;
	readonly List<Func<Store.Rec, bool>> filters;
	readonly string orderKey;

	public ParseQuery() : this(Store.ClassNameOf(typeof(T))) {}

	public ParseQuery(string className) : this(className, new List<Func<Store.Rec, bool>>(), null) {}

	ParseQuery(string className, List<Func<Store.Rec, bool>> filters, string orderKey) {
		this.className = className;
		this.filters = filters;
		this.orderKey = orderKey;
	}

	// Queries are immutable: each condition gives a new query.
	public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values) {
		var wanted = values.Cast<object>().ToList();
		var f = new List<Func<Store.Rec, bool>>(filters);
		f.Add(r => {
			var v = Store.Field(r, key);
			var items = v is IList ? ((IList)v).Cast<object>() : new[] { v };
			return items.Any(x => wanted.Any(w => Store.Same(x, w)));
		});
		return new ParseQuery<T>(className, f, orderKey);
	}

	public ParseQuery<T> OrderByDescending(string key) { return new ParseQuery<T>(className, filters, key); }

	public Task<IEnumerable<T>> FindAsync() {
		var error = Store.Unreachable();
		if (error != null) return Task.FromException<IEnumerable<T>>(error);
		try {
			return Task.FromResult<IEnumerable<T>>(run().ToList());
		} catch (Exception e) {
			return Task.FromException<IEnumerable<T>>(e);
		}
	}

	// Nothing found gives null (the game expects a null result, not a failure).
	public Task<T> FirstAsync() {
		var error = Store.Unreachable();
		if (error != null) return Task.FromException<T>(error);
		try {
			return Task.FromResult(run().FirstOrDefault());
		} catch (Exception e) {
			return Task.FromException<T>(e);
		}
	}

	IEnumerable<T> run() {
		var found = Store.All().Where(r => r.className == className && filters.All(f => f(r)));
		if (orderKey != null) found = found.OrderByDescending(r => Store.SortValue(r, orderKey), Store.ValueComparer.Instance);
		return found.Select(r => (T)Store.Materialise(Store.StateOf(r)));
	}
}

public static class ParseFacebookUtils {
	// The signed-in user's linked Facebook token, null when none.
	public static string AccessToken {
		get {
			var auth = Facebook(ParseUser.CurrentUser);
			return auth == null ? null : auth.TryGetValue("access_token", out var t) ? t as string : null;
		}
	}

	// Finds the user linked to this Facebook id, or creates one, and signs it in.
	public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime tokenExpiration) {
		var error = Store.Unreachable();
		if (error != null) return Task.FromException<ParseUser>(error);
		var rec = Store.Users().FirstOrDefault(r => FacebookId(r) == userId);
		var user = (ParseUser)Store.Materialise(rec != null ? Store.StateOf(rec) : new Store.State { className = "_User" });
		if (rec == null) user.Username = Store.NewId(25);
		user["authData"] = AuthData(userId, accessToken, tokenExpiration);
		Store.Save(user);
		Store.SetCurrentUser(user);
		return Task.FromResult(ParseUser.CurrentUser);
	}

	public static Task LinkAsync(ParseUser user, string userId, string accessToken, DateTime tokenExpiration) {
		var error = Store.Unreachable();
		if (error == null && Store.Users().Any(r => r.objectId != user.ObjectId && FacebookId(r) == userId)) {
			error = new ParseException(ParseException.ErrorCode.AccountAlreadyLinked, "This Facebook account is already linked to another user.");
		}
		if (error != null) return Task.FromException(error);
		user["authData"] = AuthData(userId, accessToken, tokenExpiration);
		Store.Save(user);
		return Task.CompletedTask;
	}

	// The user's authData.facebook ({id, access_token, expiration_date}), null when not linked.
	internal static IDictionary<string, object> Facebook(ParseObject user) {
		if (user == null) return null;
		var auth = user.Read<IDictionary<string, object>>("authData");
		return auth != null && auth.TryGetValue("facebook", out var fb) ? Store.To(fb, typeof(IDictionary<string, object>)) as IDictionary<string, object> : null;
	}

	static string FacebookId(Store.Rec r) {
		var fb = Facebook(Store.Materialise(Store.StateOf(r)));
		return fb != null && fb.TryGetValue("id", out var id) ? id as string : null;
	}

	static Dictionary<string, object> AuthData(string userId, string accessToken, DateTime expiration) {
		return new Dictionary<string, object> {
			{ "facebook", new Dictionary<string, object> {
				{ "id", userId }, { "access_token", accessToken }, { "expiration_date", Store.Iso(expiration) }
			} }
		};
	}
}

public static class ParsePush {
	// Raised for a push received in the foreground; no push service reaches this machine.
	public static event EventHandler<ParsePushNotificationEventArgs> ParsePushNotificationReceived;
}

public class ParsePushNotificationEventArgs : EventArgs {
	public IDictionary<string, object> Payload { get; }
	public string StringPayload { get; }
}

// The server side: the stored objects as JSON records, the file, and the value conversions.
internal static class Store {
	internal sealed class State {
		public string className, objectId;
		public DateTime? updatedAt;
		public Dictionary<string, object> values = new Dictionary<string, object>();
		public HashSet<string> dirty = new HashSet<string>();
	}

	internal sealed class Rec {
		public string className, objectId;
		public DateTime createdAt, updatedAt;
		public JsonObject fields = new JsonObject();
	}

	sealed class Pointer {
		public string className, objectId;
	}

	static readonly CultureInfo CI = CultureInfo.InvariantCulture;
	static readonly string[] meta = { "className", "objectId", "createdAt", "updatedAt" };
	static readonly Dictionary<string, Type> subclasses = new Dictionary<string, Type>();
	static readonly Dictionary<string, string> fieldNames = new Dictionary<string, string>();
	static List<Rec> recs;
	static string currentUserId, currentInstallationId;
	static ParseUser currentUser;
	static ParseInstallation currentInstallation;

	internal static string FilePath { get { return Path.Combine(Application.persistentDataPath, "parse.json"); } }

	internal static ParseException Unreachable() {
		if (Application.internetReachability != NetworkReachability.NotReachable) return null;
		return new ParseException(ParseException.ErrorCode.ConnectionFailed, "The connection to the Parse servers failed.");
	}

	internal static void Register(Type t) { subclasses[ClassNameOf(t)] = t; }

	internal static string ClassNameOf(Type t) {
		var a = t.GetCustomAttribute<ParseClassNameAttribute>(true);
		return a == null ? null : a.ClassName;
	}

	internal static string FieldFor(Type t, string propertyName) {
		var key = t.FullName + "." + propertyName;
		string field;
		if (!fieldNames.TryGetValue(key, out field)) {
			var p = t.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			var a = p == null ? null : p.GetCustomAttribute<ParseFieldNameAttribute>(true);
			fieldNames[key] = field = a == null ? propertyName : a.FieldName;
		}
		return field;
	}

	static Type TypeFor(string className) {
		Type t;
		if (className != null && subclasses.TryGetValue(className, out t)) return t;
		return className == "_User" ? typeof(ParseUser) : className == "_Installation" ? typeof(ParseInstallation) : typeof(ParseObject);
	}

	// Instances are made when asked for, so a subclass registered after the file was read still applies.
	internal static ParseObject Materialise(State s) {
		var o = (ParseObject)Activator.CreateInstance(TypeFor(s.className), true);
		o.state = s;
		return o;
	}

	internal static State StateOf(Rec r) {
		var s = new State { className = r.className, objectId = r.objectId, updatedAt = r.updatedAt };
		foreach (var kv in r.fields) s.values[kv.Key] = Decode(kv.Value);
		return s;
	}

	internal static IEnumerable<Rec> All() {
		Load();
		return recs;
	}

	internal static IEnumerable<Rec> Users() { return All().Where(r => r.className == "_User"); }

	static Rec Find(string objectId) { return objectId == null ? null : All().FirstOrDefault(r => r.objectId == objectId); }

	internal static object Field(Rec r, string key) {
		JsonNode n;
		return r.fields.TryGetPropertyValue(key, out n) ? Decode(n) : null;
	}

	internal static object SortValue(Rec r, string key) {
		if (key == "createdAt") return r.createdAt;
		if (key == "updatedAt") return r.updatedAt;
		return Field(r, key);
	}

	internal static ParseUser CurrentUser() {
		Load();
		if (currentUserId == null) return null;
		if (currentUser == null || currentUser.ObjectId != currentUserId) {
			var r = Find(currentUserId);
			currentUser = r == null ? null : (ParseUser)Materialise(StateOf(r));
		} else if (!TypeFor("_User").IsInstanceOfType(currentUser)) {
			// Signed in before its subclass was registered: the same data under the registered type.
			currentUser = (ParseUser)Materialise(currentUser.state);
		}
		return currentUser;
	}

	internal static void SetCurrentUser(ParseUser user) {
		currentUser = user;
		currentUserId = user.ObjectId;
		Write();
	}

	internal static ParseInstallation CurrentInstallation() {
		Load();
		if (currentInstallation == null) {
			var r = Find(currentInstallationId);
			currentInstallation = r == null ? new ParseInstallation() : (ParseInstallation)Materialise(StateOf(r));
		}
		return currentInstallation;
	}

	// Stores the object's changed fields (all of them for a new object), then writes the file.
	internal static void Save(ParseObject o) {
		Load();
		o.OnSaving();
		var s = o.state;
		var now = DateTime.UtcNow;
		var r = Find(s.objectId);
		if (r == null) {
			if (s.objectId == null) s.objectId = NewId(10);
			r = new Rec { className = s.className, objectId = s.objectId, createdAt = now };
			recs.Add(r);
			s.dirty.UnionWith(s.values.Keys);
		}
		r.updatedAt = now;
		s.updatedAt = now;
		foreach (var key in s.dirty.ToList()) r.fields[key] = Encode(s.values[key]);
		s.dirty.Clear();
		if (currentInstallation != null && currentInstallation.state == s) currentInstallationId = s.objectId;
		Write();
	}

	static void Load() {
		if (recs != null) return;
		recs = new List<Rec>();
		if (!File.Exists(FilePath)) return;
		JsonObject root;
		try {
			var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
			root = JsonNode.Parse(File.ReadAllText(FilePath), null, options) as JsonObject;
		} catch (Exception e) {
			Debug.LogError("Parse: " + FilePath + " is not readable JSON, starting empty: " + e.Message);
			return;
		}
		if (root == null) return;
		currentUserId = Text(root["currentUser"]);
		currentInstallationId = Text(root["currentInstallation"]);
		bool filled = false;
		var now = DateTime.UtcNow;
		foreach (var node in root["objects"] as JsonArray ?? new JsonArray()) {
			var o = node as JsonObject;
			if (o == null || Text(o["className"]) == null) {
				Debug.LogWarning("Parse: an entry of " + FilePath + " has no className, skipped");
				continue;
			}
			var r = new Rec { className = Text(o["className"]), objectId = Text(o["objectId"]) };
			var created = Date(o["createdAt"]);
			var updated = Date(o["updatedAt"]);
			filled |= r.objectId == null || created == null || updated == null;
			r.objectId = r.objectId ?? NewId(10);
			r.createdAt = created ?? now;
			r.updatedAt = updated ?? r.createdAt;
			foreach (var kv in o) {
				if (!meta.Contains(kv.Key)) r.fields[kv.Key] = kv.Value == null ? null : kv.Value.DeepClone();
			}
			recs.Add(r);
		}
		if (filled) Write();
	}

	static void Write() {
		var objects = new JsonArray();
		foreach (var r in recs) {
			var o = new JsonObject {
				["className"] = r.className, ["objectId"] = r.objectId,
				["createdAt"] = Iso(r.createdAt), ["updatedAt"] = Iso(r.updatedAt)
			};
			foreach (var kv in r.fields) o[kv.Key] = kv.Value == null ? null : kv.Value.DeepClone();
			objects.Add(o);
		}
		var root = new JsonObject { ["currentUser"] = currentUserId, ["currentInstallation"] = currentInstallationId, ["objects"] = objects };
		Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
		var options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		File.WriteAllText(FilePath, root.ToJsonString(options));
	}

	internal static string NewId(int length) {
		const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
		var c = new char[length];
		for (int i = 0; i < length; i++) c[i] = chars[System.Random.Shared.Next(chars.Length)];
		return new string(c);
	}

	internal static string Iso(DateTime d) { return d.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CI); }

	static string Text(JsonNode n) {
		string s;
		return n is JsonValue && ((JsonValue)n).TryGetValue(out s) ? s : null;
	}

	static DateTime? Date(JsonNode n) {
		var text = n is JsonObject ? Text(n["iso"]) : Text(n);
		DateTime d;
		if (text != null && DateTime.TryParse(text, CI, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d)) return d;
		return null;
	}

	// JSON to values: numbers as long or double, arrays as List<object>, objects as
	// Dictionary<string, object>, pointers kept unresolved until asked for.
	static object Decode(JsonNode n) {
		if (n == null) return null;
		var a = n as JsonArray;
		if (a != null) return a.Select(Decode).ToList();
		var o = n as JsonObject;
		if (o != null) {
			var type = Text(o["__type"]);
			if (type == "Pointer") return new Pointer { className = Text(o["className"]), objectId = Text(o["objectId"]) };
			if (type == "Date") return Date(o);
			return o.ToDictionary(kv => kv.Key, kv => Decode(kv.Value));
		}
		var v = (JsonValue)n;
		switch (v.GetValueKind()) {
		case JsonValueKind.String: return v.GetValue<string>();
		case JsonValueKind.True: return true;
		case JsonValueKind.False: return false;
		case JsonValueKind.Number:
			long l;
			return v.TryGetValue(out l) ? (object)l : v.GetValue<double>();
		default: return null;
		}
	}

	static JsonNode Encode(object v) {
		if (v == null) return null;
		if (v is string) return JsonValue.Create((string)v);
		if (v is bool) return JsonValue.Create((bool)v);
		// A float keeps its shortest text (0.42f is stored as 0.42, not 0.41999998688697815).
		if (v is float) return JsonValue.Create(double.Parse(((float)v).ToString("R", CI), CI));
		if (v is double || v is decimal) return JsonValue.Create(Convert.ToDouble(v, CI));
		if (v is sbyte || v is byte || v is short || v is ushort || v is int || v is uint || v is long) return JsonValue.Create(Convert.ToInt64(v, CI));
		if (v is DateTime) return new JsonObject { ["__type"] = "Date", ["iso"] = Iso((DateTime)v) };
		var po = v as ParseObject;
		if (po != null) {
			// An object stored before it was ever saved is saved first, as the SDK does.
			if (po.ObjectId == null) Save(po);
			return PointerJson(po.ClassName, po.ObjectId);
		}
		var p = v as Pointer;
		if (p != null) return PointerJson(p.className, p.objectId);
		var d = v as IDictionary;
		if (d != null) {
			var o = new JsonObject();
			foreach (DictionaryEntry e in d) o[e.Key.ToString()] = Encode(e.Value);
			return o;
		}
		var list = v as IEnumerable;
		if (list != null) {
			var a = new JsonArray();
			foreach (var x in list) a.Add(Encode(x));
			return a;
		}
		throw new ArgumentException("Parse cannot store a value of type " + v.GetType().Name);
	}

	static JsonObject PointerJson(string className, string objectId) {
		return new JsonObject { ["__type"] = "Pointer", ["className"] = className, ["objectId"] = objectId };
	}

	// A stored value as the asked type: numbers between numeric types, lists and dictionaries
	// element by element, pointers as the registered subclass.
	internal static object To(object v, Type t) {
		var p = v as Pointer;
		if (p != null) {
			var r = Find(p.objectId);
			v = Materialise(r != null ? StateOf(r) : new State { className = p.className, objectId = p.objectId });
		}
		if (v == null) {
			if (!t.IsValueType || Nullable.GetUnderlyingType(t) != null) return null;
			throw new InvalidCastException("null is not a " + t.Name);
		}
		if (t.IsInstanceOfType(v)) return v;
		var under = Nullable.GetUnderlyingType(t);
		if (under != null) return To(v, under);
		var po = v as ParseObject;
		if (po != null && typeof(ParseObject).IsAssignableFrom(t)) {
			var m = Materialise(po.state);
			if (t.IsInstanceOfType(m)) return m;
		}
		if (v is IConvertible && !(v is string && t != typeof(string))) {
			if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(v, CI));
			if (t.IsPrimitive || t == typeof(decimal) || t == typeof(string)) return Convert.ChangeType(v, t, CI);
		}
		if (v is IEnumerable && !(v is string)) {
			if (t.IsArray) {
				var items = ((IEnumerable)v).Cast<object>().ToList();
				var arr = Array.CreateInstance(t.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++) arr.SetValue(To(items[i], t.GetElementType()), i);
				return arr;
			}
			if (t.IsGenericType) {
				var def = t.GetGenericTypeDefinition();
				var args = t.GetGenericArguments();
				var d = v as IDictionary;
				if (d != null && args.Length == 2 && args[0] == typeof(string) &&
					(def == typeof(Dictionary<,>) || def == typeof(IDictionary<,>) || def == typeof(IReadOnlyDictionary<,>))) {
					var result = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
					foreach (DictionaryEntry e in d) result[e.Key.ToString()] = To(e.Value, args[1]);
					return result;
				}
				if (d == null && args.Length == 1 && (def == typeof(List<>) || def == typeof(IList<>) || def == typeof(ICollection<>) ||
					def == typeof(IEnumerable<>) || def == typeof(IReadOnlyList<>) || def == typeof(IReadOnlyCollection<>))) {
					var result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(args));
					foreach (var x in (IEnumerable)v) result.Add(To(x, args[0]));
					return result;
				}
			}
		}
		throw new InvalidCastException("Cannot convert " + v.GetType().Name + " to " + t.Name);
	}

	// Equality as the server compares: numbers by value, objects by id.
	internal static bool Same(object a, object b) {
		a = Identity(a);
		b = Identity(b);
		if (IsNumber(a) && IsNumber(b)) return Convert.ToDouble(a, CI) == Convert.ToDouble(b, CI);
		return Equals(a, b);
	}

	static object Identity(object v) {
		if (v is ParseObject) return ((ParseObject)v).ObjectId;
		if (v is Pointer) return ((Pointer)v).objectId;
		return v;
	}

	static bool IsNumber(object v) {
		return v is sbyte || v is byte || v is short || v is ushort || v is int || v is uint || v is long || v is ulong || v is float || v is double || v is decimal;
	}

	// Orders missing values first (so last when descending), then numbers, texts, dates, booleans.
	internal sealed class ValueComparer : IComparer<object> {
		public static readonly ValueComparer Instance = new ValueComparer();

		public int Compare(object a, object b) {
			if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
			if (IsNumber(a) && IsNumber(b)) return Convert.ToDouble(a, CI).CompareTo(Convert.ToDouble(b, CI));
			if (a is string && b is string) return string.CompareOrdinal((string)a, (string)b);
			if (a is DateTime && b is DateTime) return ((DateTime)a).CompareTo((DateTime)b);
			if (a is bool && b is bool) return ((bool)a).CompareTo((bool)b);
			return 0;
		}
	}
}
}
