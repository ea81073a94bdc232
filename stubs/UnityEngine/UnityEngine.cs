// Stand-in for the Unity engine: the members that src/ and the Player call, and the frame loop (MonoBehaviour.Frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace UnityEngine {

	public class Object {
		public string name;
		/// <summary>
		/// Returns the same object, unlike Unity, which returns a new copy.
		/// </summary>
		public static Object Instantiate(Object o) { return o; }
		/// <summary>
		/// Only a GameObject is removed, and at once; Unity also removes a component passed here
		/// and defers destruction to the end of the frame.
		/// </summary>
		public static void Destroy(Object o)
		{
			(o as GameObject)?.Kill();
		}
		internal static Object Asset(string file, byte[] b)
		{
			string n = Path.GetFileNameWithoutExtension(file);
			switch (Path.GetExtension(file)) {
			case ".ttf": return new Font { name = n };
			case ".png": return new Texture2D(n, b);
			default: return new TextAsset { name = n, bytes = b };
			}
		}
	}

	public class GameObject : Object {
		static List<GameObject> all = new List<GameObject>();
		List<Component> comps = new List<Component>();
		public Transform transform;
		public GameObject(string n)
		{
			name = n;
			transform = new Transform { gameObject = this };
			all.Add(this);
		}
		public static GameObject Find(string n) { return all.Find(g => g.name == n); }
		public Component AddComponent(Type t)
		{
			var c = (Component)Activator.CreateInstance(t);
			c.gameObject = this;
			comps.Add(c);
			(c as MonoBehaviour)?.Added();
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public T GetComponent<T>() { return comps.OfType<T>().FirstOrDefault(); }
		internal Component GetComponent(Type t) { return comps.Find(t.IsInstanceOfType); }
		internal void Kill()
		{
			all.Remove(this);
			foreach (var c in comps) (c as MonoBehaviour)?.Drop();
			foreach (var t in transform.children.ToArray()) t.gameObject.Kill();
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Transform : Component {
		internal List<Transform> children = new List<Transform>();
		Transform up;
		public Vector3 position, localScale;
		public Transform parent {
			get { return up; }
			set { up?.children.Remove(this); up = value; up?.children.Add(this); }
		}
		public Transform FindChild(string path)
		{
			Transform t = this;
			foreach (var n in path.Split('/')) t = t?.children.Find(c => c.gameObject.name == n);
			return t;
		}
	}

	public struct Vector3 {
		public float x, y, z;
		public static Vector3 zero = new Vector3();
		public static Vector3 one = new Vector3 { x = 1, y = 1, z = 1 };
	}

	public class MonoBehaviour : Component {
		class Routine { public MonoBehaviour b; public IEnumerator e; public DateTime at; }
		static List<MonoBehaviour> live = new List<MonoBehaviour>(), fresh = new List<MonoBehaviour>();
		static List<Routine> routines = new List<Routine>();

		// One frame: new behaviours get Awake then Start, each coroutine resumes once, then OnGUI.
		public static void Frame()
		{
			var n = fresh.ToArray();
			fresh.Clear();
			live.AddRange(n);
			foreach (var b in n) b.Send("Awake");
			foreach (var b in n) b.Send("Start");
			foreach (var r in routines.ToArray()) if (routines.Contains(r) && r.at <= DateTime.Now) Step(r);
			foreach (var b in live.ToArray()) b.Send("OnGUI");
		}
		/// <summary>
		/// Returns nothing, unlike Unity's Coroutine handle; a yielded IEnumerator is not run as a
		/// nested coroutine here, and only WaitForSeconds delays the next step, while Unity waits
		/// for the nested routine to finish.
		/// </summary>
		public void StartCoroutine(IEnumerator e)
		{
			var r = new Routine { b = this, e = e };
			routines.Add(r);
			Step(r);
		}
		static void Step(Routine r)
		{
			bool more = false;
			try { more = r.e.MoveNext(); } catch (Exception x) { Debug.LogError(x); }
			if (!more) routines.Remove(r);
			else if (r.e.Current is WaitForSeconds w) r.at = DateTime.Now.AddSeconds(w.seconds);
		}
		void Send(string m)
		{
			if (!live.Contains(this)) return;
			try { GetType().GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null); }
			catch (TargetInvocationException x) { Debug.LogError(x.InnerException); }
		}
		internal void Added() { fresh.Add(this); }
		internal void Drop()
		{
			Send("OnDestroy");
			live.Remove(this);
			fresh.Remove(this);
			routines.RemoveAll(r => r.b == this);
		}
	}

	public class WaitForSeconds {
		public float seconds;
		public WaitForSeconds(float s) { seconds = s; }
	}

	public static class Application {
		public static string dataPath, persistentDataPath;
		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
	}

	public static class PlayerPrefs {
		static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		static Dictionary<string, string> Read()
		{
			if (!File.Exists(file)) return new Dictionary<string, string>();
			return File.ReadAllLines(file).Select(l => l.Split('=', 2)).ToDictionary(a => a[0], a => a[1]);
		}
		public static bool HasKey(string k) { return Read().ContainsKey(k); }
		public static string GetString(string k) { return Read().GetValueOrDefault(k, ""); }
		public static void SetString(string k, string v)
		{
			var d = Read();
			d[k] = v;
			// Each SetString writes the file at once, where Unity keeps changes in memory until
			// Save or quit.
			File.WriteAllLines(file, d.Select(p => p.Key + "=" + p.Value));
		}
	}

	public static class Debug {
		public static void Log(object m) { Console.WriteLine(m); }
		public static void LogError(object m) { Console.WriteLine("Error: " + m); }
	}

	public static class Screen {
		/// <summary>
		/// A fixed 960 by 640 screen here, where Unity reports the real display size.
		/// </summary>
		public static int width = 960, height = 640, sleepTimeout;
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1;
	}

	public static class Resources {
		// The file dataPath/Resources/path.*: a .prefab is built anew at each call.
		public static Object Load(string path)
		{
			// A missing folder throws DirectoryNotFoundException here, where Unity's
			// Resources.Load returns null.
			string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path));
			string f = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
			if (f == null) return null;
			return f.EndsWith(".prefab") ? Prefab(File.ReadAllLines(f)) : Object.Asset(f, File.ReadAllBytes(f));
		}
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }

		// A line an object, the root first: path [Component ...] [field=path ...], paths relative to the root.
		static GameObject Prefab(string[] lines)
		{
			GameObject root = null;
			var sets = new List<Action>();
			Func<string, GameObject> at = p => p == "" ? root : root.transform.FindChild(p).gameObject;
			foreach (var l in lines.Where(l => l.Trim() != "")) {
				var w = l.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				GameObject go = root == null ? root = new GameObject(w[0]) : new GameObject(Path.GetFileName(w[0]));
				if (go != root) go.transform.parent = at(Path.GetDirectoryName(w[0])).transform;
				Component c = null;
				foreach (var s in w.Skip(1)) {
					var kv = s.Split('=');
					var owner = c;
					if (kv.Length == 1) c = go.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(s)).First(t => t != null));
					else sets.Add(() => {
						var f = owner.GetType().GetField(kv[0]);
						var target = at(kv[1]);
						f.SetValue(owner, f.FieldType == typeof(GameObject) ? target : target.GetComponent(f.FieldType));
					});
				}
			}
			sets.ForEach(a => a());
			return root;
		}
	}

	public class WWW {
		static HttpClient http = new HttpClient();
		AssetBundle ab;
		public string error;
		public byte[] bytes;
		string url;

		// Loads at once: http:// through HttpClient, file:// and plain paths from disk.
		public WWW(string url)
		{
			this.url = url;
			try {
				if (url.StartsWith("http://")) {
					var r = http.GetAsync(url).Result;
					bytes = r.Content.ReadAsByteArrayAsync().Result;
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				} else {
					bytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
				}
			} catch (Exception e) {
				error = e.Message;
			}
		}
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { return new Texture2D(Path.GetFileNameWithoutExtension(url), bytes); } }
		public AssetBundle assetBundle {
			get {
				if (ab == null && bytes != null) {
					try { ab = new AssetBundle(bytes); } catch (InvalidDataException) { }
				}
				return ab;
			}
		}
		/// <summary>
		/// Does nothing, where Unity's WWW frees its request.
		/// </summary>
		public void Dispose() { }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
	}

	// A zip: mainAsset is its first entry, Load(name) the entry of that name without its extension.
	public class AssetBundle : Object {
		List<Object> assets = new List<Object>();
		internal AssetBundle(byte[] b)
		{
			using (var z = new ZipArchive(new MemoryStream(b))) {
				foreach (var e in z.Entries) {
					var m = new MemoryStream();
					using (var s = e.Open()) s.CopyTo(m);
					assets.Add(Asset(e.Name, m.ToArray()));
				}
			}
		}
		public Object mainAsset { get { return assets.FirstOrDefault(); } }
		public Object Load(string n) { return assets.Find(a => a.name == n); }
	}

	public class TextAsset : Object {
		public byte[] bytes;
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
	}

	public class Font : Object { }

	public class Texture : Object {
		public int width, height;
	}

	public class Texture2D : Texture {
		// Width and height from the PNG header.
		internal Texture2D(string n, byte[] png)
		{
			name = n;
			width = png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19];
			height = png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23];
		}
	}

	// The renderer: prints each distinct call once.
	public static class GUI {
		static HashSet<string> drawn = new HashSet<string>();
		static void Print(string s) { if (drawn.Add(s)) Console.WriteLine(s); }
		public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alphaBlend = true) { Print("GUI.DrawTexture " + r + " " + t.name); }
		public static void Label(Rect r, string text, GUIStyle s) { Print("GUI.Label " + r + " " + text); }
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float w, float h) { this.x = x; this.y = y; width = w; height = h; }
		public override string ToString() { return string.Format("({0}, {1}, {2}, {3})", x, y, width, height); }
	}

	public class GUIStyle {
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
	}

	public class GUIStyleState {
		public Color textColor;
	}

	public struct Color {
		public float r, g, b, a;
		public static Color white = new Color { r = 1, g = 1, b = 1, a = 1 };
	}

	public enum TextAnchor { MiddleCenter }

	public enum ScaleMode { StretchToFill, ScaleAndCrop }

	// The Android activity is played by the environment: Call answers the variable named after the method.
	public class AndroidJavaObject {
		public T Call<T>(string method)
		{
			string v = Environment.GetEnvironmentVariable(method);
			return v == null ? default(T) : (T)Convert.ChangeType(v, typeof(T));
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		/// <summary>
		/// The class name is ignored, where Unity loads that Java class; GetStatic ignores its
		/// field name too and just returns a new object.
		/// </summary>
		public AndroidJavaClass(string name) { }
		public T GetStatic<T>(string field) where T : AndroidJavaObject, new() { return new T(); }
	}
}
