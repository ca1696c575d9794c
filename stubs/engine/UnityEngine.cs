// Stand-in for the Unity engine: only the members this project calls, with no renderer and no physics.
// FrameLoop takes the place of Unity's player: the host calls FrameLoop.Frame() once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using StbImageWriteSharp;

namespace UnityEngine {

public static class FrameLoop {
	internal static int frame;
	internal static float time;
	internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
	internal static List<Object> doomed = new List<Object>();

	// Start for new behaviours, Update, the coroutines, then what Destroy named
	public static void Frame() {
		// Only Start and Update are ever sent; Awake, OnEnable and the other messages Unity sends
		// never are.
		foreach(MonoBehaviour b in behaviours.ToArray()) {
			if(!b.started) {
				b.started = true;
				b.Receive("Start", null);
			}
		}
		foreach(MonoBehaviour b in behaviours.ToArray())
			b.Receive("Update", null);
		foreach(MonoBehaviour b in behaviours.ToArray())
			foreach(Coroutine c in b.routines.ToArray())
				c.Step();
		foreach(Object o in doomed.ToArray())
			Kill(o);
		doomed.Clear();
		foreach(MonoBehaviour b in behaviours)
			b.routines.RemoveAll(c => c.done);
		frame++;
		time += 0.02f;
	}

	public static bool busy {
		get { return behaviours.Any(b => b.routines.Any(c => !c.done)); }
	}

	static void Kill(Object o) {
		o.destroyed = true;
		GameObject g = o as GameObject;
		if(g == null)
			return;
		foreach(Transform child in g.transform)
			Kill(child.gameObject);
		g.transform.parent = null;
		GameObject.all.Remove(g);
		foreach(Component c in g.components) {
			c.destroyed = true;
			behaviours.Remove(c as MonoBehaviour);
		}
	}
}

public class Object {
	string objectName;
	internal bool destroyed;

	public virtual string name {
		get { return objectName; }
		set { objectName = value; }
	}

	public static implicit operator bool(Object o) {
		return o != null && !o.destroyed;
	}

	public static void Destroy(Object o) {
		FrameLoop.doomed.Add(o);
	}

	/// <summary>
	/// Copies only name, tag, layer, pose and child objects, not components, and adds "(Clone)" to
	/// the root only; Unity clones the components too.
	/// </summary>
	public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
		GameObject copy = Copy((GameObject)original);
		copy.name += "(Clone)";
		copy.transform.position = position;
		copy.transform.rotation = rotation;
		return copy;
	}

	static GameObject Copy(GameObject original) {
		GameObject copy = new GameObject(original.name);
		copy.tag = original.tag;
		copy.layer = original.layer;
		copy.transform.position = original.transform.position;
		copy.transform.rotation = original.transform.rotation;
		foreach(Transform child in original.transform)
			Copy(child.gameObject).transform.parent = copy.transform;
		return copy;
	}
}

public class GameObject : Object {
	internal static List<GameObject> all = new List<GameObject>();
	internal List<Component> components = new List<Component>();
	public string tag = "Untagged";
	public int layer;
	public bool activeSelf = true;
	public Transform transform;

	public GameObject(string name) {
		this.name = name;
		transform = AddComponent<Transform>();
		all.Add(this);
	}

	/// <summary>
	/// Only the flag changes: behaviours on an inactive object still get Start, Update and their
	/// coroutines, unlike Unity.
	/// </summary>
	public void SetActive(bool value) {
		activeSelf = value;
	}

	public T AddComponent<T>() where T : Component, new() {
		T c = new T();
		c.gameObject = this;
		components.Add(c);
		if(c is MonoBehaviour)
			FrameLoop.behaviours.Add(c as MonoBehaviour);
		return c;
	}

	public T GetComponent<T>() where T : Component {
		return GetComponents<T>().FirstOrDefault();
	}

	public T[] GetComponents<T>() where T : Component {
		return components.OfType<T>().ToArray();
	}

	public T GetComponentInChildren<T>() where T : Component {
		return GetComponentsInChildren<T>().FirstOrDefault();
	}

	/// <summary>
	/// Inactive descendants are included, while Unity's overload with no argument skips them.
	/// </summary>
	public T[] GetComponentsInChildren<T>() where T : Component {
		List<T> found = new List<T>(GetComponents<T>());
		foreach(Transform child in transform)
			found.AddRange(child.gameObject.GetComponentsInChildren<T>());
		return found.ToArray();
	}

	public Rigidbody rigidbody {
		get { return GetComponent<Rigidbody>(); }
	}

	// "/root/child/..."
	public static GameObject Find(string path) {
		// The first name always has to be a root object, even without a leading slash, and
		// inactive objects are found too; Unity's Find searches any active object for a bare name.
		string[] names = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
		GameObject found = all.FirstOrDefault(g => g.transform.parent == null && g.name == names[0]);
		for(int i = 1; i < names.Length && found != null; i++)
			found = found.transform.children.Select(t => t.gameObject).FirstOrDefault(g => g.name == names[i]);
		return found;
	}

	public void SendMessage(string methodName, object value = null) {
		bool received = false;
		foreach(MonoBehaviour b in GetComponents<MonoBehaviour>())
			received |= b.Receive(methodName, value);
		if(!received)
			Debug.Log("SendMessage " + methodName + " has no receiver!");
	}
}

public class Component : Object {
	public GameObject gameObject;

	public Transform transform {
		get { return gameObject.transform; }
	}

	public override string name {
		get { return gameObject.name; }
		set { gameObject.name = value; }
	}

	public void SendMessage(string methodName, object value = null) {
		gameObject.SendMessage(methodName, value);
	}
}

public class Transform : Component, IEnumerable {
	internal List<Transform> children = new List<Transform>();
	Transform parentTransform;
	/// <summary>
	/// Position and rotation are world values kept per transform: moving or reparenting a parent
	/// leaves its children where they are, unlike Unity.
	/// </summary>
	public Vector3 position;
	public Quaternion rotation = Quaternion.identity;

	public Transform parent {
		get { return parentTransform; }
		set {
			if(parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = value;
			if(value != null)
				value.children.Add(this);
		}
	}

	public int childCount {
		get { return children.Count; }
	}

	public IEnumerator GetEnumerator() {
		return children.ToArray().GetEnumerator();
	}
}

public class MonoBehaviour : Component {
	internal bool started;
	internal List<Coroutine> routines = new List<Coroutine>();

	public Coroutine StartCoroutine(IEnumerator routine) {
		Coroutine c = new Coroutine();
		c.routine = routine;
		routines.Add(c);
		c.Step();
		return c;
	}

	// calls the method if this behaviour has it, as a coroutine when it returns IEnumerator
	internal bool Receive(string methodName, object value) {
		MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if(m == null)
			return false;
		object r = m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
		if(r is IEnumerator)
			StartCoroutine((IEnumerator)r);
		return true;
	}
}

public class Coroutine {
	internal IEnumerator routine;
	internal bool done;
	object wait;
	int frame = -1;
	float time;

	internal void Step() {
		if(done || !Ready())
			return;
		done = !routine.MoveNext();
		wait = done ? null : routine.Current;
		frame = FrameLoop.frame;
		time = FrameLoop.time;
	}

	bool Ready() {
		if(wait is Coroutine)
			return ((Coroutine)wait).done;
		if(wait is WWW)
			return ((WWW)wait).isDone;
		if(wait is WaitForSeconds)
			return FrameLoop.time >= time + ((WaitForSeconds)wait).seconds;
		// Any other yielded value, WaitForEndOfFrame included, resumes on the next Frame, whereas
		// Unity resumes WaitForEndOfFrame late in the same frame.
		return FrameLoop.frame > frame;
	}
}

public class WaitForEndOfFrame {
}

public class WaitForFixedUpdate {
}

public class WaitForSeconds {
	internal float seconds;

	public WaitForSeconds(float seconds) {
		this.seconds = seconds;
	}
}

public class Rigidbody : Component {
	public bool isKinematic;
}

public class HingeJoint : Component {
	public Vector3 axis;
	public Vector3 anchor;
	public bool useMotor;
	public JointMotor motor;
	public Rigidbody connectedBody;
}

public struct JointMotor {
	public float targetVelocity;
	public float force;
}

public class Camera : Component {
	public static Camera main {
		get { return GameObject.all.Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(); }
	}
}

public struct Vector2 {
}

public struct Vector3 {
	public float x, y, z;

	public Vector3(float x, float y, float z) {
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static Vector3 zero {
		get { return new Vector3(0, 0, 0); }
	}

	public static Vector3 operator +(Vector3 a, Vector3 b) {
		return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public static Vector3 operator /(Vector3 a, float d) {
		return new Vector3(a.x / d, a.y / d, a.z / d);
	}

	public static float Distance(Vector3 a, Vector3 b) {
		return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
	}
}

public struct Quaternion {
	public float x, y, z, w;

	public static Quaternion identity {
		get { Quaternion q = new Quaternion(); q.w = 1; return q; }
	}
}

public struct Color {
	public float r, g, b, a;

	public Color(float r, float g, float b, float a) {
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}
}

public struct Rect {
	public Rect(float x, float y, float width, float height) {
	}
}

public struct Ray {
}

public struct RaycastHit {
}

public static class Mathf {
	public static float Floor(float f) {
		return (float)Math.Floor(f);
	}
}

public static class Screen {
	public static int width = 1024;
	public static int height = 768;
}

public struct LayerMask {
	public static int NameToLayer(string layerName) {
		// Only "TD" is a defined layer here, as 8; Unity reads the project's layer list, and also
		// gives -1 for an unknown name.
		return layerName == "TD" ? 8 : -1;
	}
}

public static class Debug {
	public static void Log(object message) {
		Console.WriteLine(message);
	}
}

public enum RuntimePlatform { LinuxPlayer }

public static class Application {
	public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
	public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SaveLoadAll");

	// the level is not in this project: the current scene ends, as in Unity
	public static void LoadLevel(int level) {
		Debug.Log("LoadLevel " + level);
		foreach(GameObject g in GameObject.all)
			if(g.transform.parent == null)
				Object.Destroy(g);
	}
}

public enum DeviceType { Desktop }

public static class SystemInfo {
	public static string deviceUniqueIdentifier = Environment.MachineName;
	public static DeviceType deviceType = DeviceType.Desktop;
	public static string deviceModel = Environment.OSVersion.ToString();
}

// kept in PlayerPrefs.json under Application.persistentDataPath
public static class PlayerPrefs {
	static Dictionary<string, string> prefs;
	static string file;

	static Dictionary<string, string> Prefs() {
		string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		if(path != file) {
			file = path;
			prefs = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
		}
		return prefs;
	}

	public static string GetString(string key) {
		string value;
		return Prefs().TryGetValue(key, out value) ? value : "";
	}

	public static bool HasKey(string key) {
		return Prefs().ContainsKey(key);
	}

	public static void SetString(string key, string value) {
		Prefs()[key] = value;
		Save();
	}

	public static void DeleteKey(string key) {
		Prefs().Remove(key);
		Save();
	}

	/// <summary>
	/// Every SetString and DeleteKey rewrites the file at once, while Unity defers writing to
	/// PlayerPrefs.Save or quitting.
	/// </summary>
	static void Save() {
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(file, JsonSerializer.Serialize(prefs, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true }));
	}
}

public enum TextureFormat { RGB24 }

// rows from the bottom up, as in Unity
public class Texture2D : Object {
	public int width, height;
	public TextureFormat format;
	Color[] pixels;

	public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
		this.width = width;
		this.height = height;
		this.format = format;
		pixels = new Color[width * height];
	}

	public Color[] GetPixels(int miplevel) {
		return (Color[])pixels.Clone();
	}

	public void SetPixels(Color[] colors, int miplevel) {
		pixels = (Color[])colors.Clone();
	}

	public void Apply() {
	}

	// there is no renderer to read from
	public void ReadPixels(Rect source, int destX, int destY) {
	}

	// u and v from 0 to 1, texel centres at half a texel, wrapping around
	public Color GetPixelBilinear(float u, float v) {
		float x = u * width - 0.5f, y = v * height - 0.5f;
		int i = (int)Math.Floor(x), j = (int)Math.Floor(y);
		return Lerp(Lerp(At(i, j), At(i + 1, j), x - i), Lerp(At(i, j + 1), At(i + 1, j + 1), x - i), y - j);
	}

	Color At(int x, int y) {
		return pixels[(y % height + height) % height * width + (x % width + width) % width];
	}

	static Color Lerp(Color a, Color b, float t) {
		return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
	}

	public byte[] EncodeToPNG() {
		byte[] rgb = new byte[width * height * 3];
		for(int i = 0; i < pixels.Length; i++) {
			Color c = pixels[(height - 1 - i / width) * width + i % width];
			rgb[i * 3] = ToByte(c.r);
			rgb[i * 3 + 1] = ToByte(c.g);
			rgb[i * 3 + 2] = ToByte(c.b);
		}
		MemoryStream png = new MemoryStream();
		new ImageWriter().WritePng(rgb, width, height, ColorComponents.RedGreenBlue, png);
		return png.ToArray();
	}

	static byte ToByte(float f) {
		return (byte)Math.Round(Math.Clamp(f, 0, 1) * 255);
	}
}

// real HTTP: a GET without a form, a multipart/form-data POST with one
public class WWW {
	Task request;
	public string error;
	public string text;

	public WWW(string url, WWWForm form = null) {
		request = Send(url, form);
	}

	async Task Send(string url, WWWForm form) {
		try {
			HttpClient client = new HttpClient();
			HttpResponseMessage response = form == null ? await client.GetAsync(url) : await client.PostAsync(url, form.content);
			text = await response.Content.ReadAsStringAsync();
			if(!response.IsSuccessStatusCode)
				error = (int)response.StatusCode + " " + response.ReasonPhrase;
		} catch(Exception e) {
			error = e.Message;
		}
	}

	public bool isDone {
		get { return request.IsCompleted; }
	}
}

public class WWWForm {
	internal MultipartFormDataContent content = new MultipartFormDataContent();

	public void AddField(string fieldName, string value) {
		content.Add(new StringContent(value), fieldName);
	}

	public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) {
		ByteArrayContent file = new ByteArrayContent(contents);
		file.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
		content.Add(file, fieldName, fileName);
	}
}

}
