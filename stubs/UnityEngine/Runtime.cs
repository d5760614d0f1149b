// Stand-in for UnityEngine runtime services: Time, Random, Debug, Application, Screen, QualitySettings, AudioListener, PlayerPrefs, Resources, LayerMask, attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Time, Screen, PlayerPrefs, Resources and the rest here run without a player window. Nothing
	/// is drawn or opened, the screen size comes from SCREEN_WIDTH and SCREEN_HEIGHT (1280 by 720
	/// by default), and PlayerPrefs live in a tab-separated text file named by UNITY_PREFS_FILE or
	/// playerprefs.txt.
	/// </summary>
	public static class Time
	{
		internal static double now, fixedNow, real;
		internal static float delta;
		internal static bool inFixed;
		static float scale = 1f;
		internal static double timeD { get { return inFixed ? fixedNow : now; } }
		internal static void Clear() { now = fixedNow = real = 0; delta = 0; scale = 1f; inFixed = false; }
		internal static void BeginFrame(float dt) { real += dt; delta = dt * scale; now += delta; }
		public static float time { get { return (float)timeD; } }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : delta; } }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }
		public static float realtimeSinceStartup { get { return (float)real; } }
		public static int frameCount { get { return Engine.frameCount; } }
	}

	public static class Random
	{
		static System.Random rng = new System.Random(); // seeded from the clock at start, as Unity does
		/// <summary>
		/// Seeding uses System.Random, so a given seed yields different numbers than in Unity. The
		/// float Range also never returns max itself, while Unity's float Range can.
		/// </summary>
		public static void InitState(int seed) { rng = new System.Random(seed); }
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogWarning(object message) { Console.Out.WriteLine("WARNING: " + message); }
		public static void LogError(object message) { Console.Out.WriteLine("ERROR: " + message); }
		public static void LogException(Exception e)
		{
			StringBuilder sb = new StringBuilder("EXCEPTION: " + e.GetType().FullName + ": " + e.Message);
			foreach (string l in (e.StackTrace ?? "").Split('\n'))
				if (!l.Contains("System.Reflection") && !l.Contains("InvokeStub_")) sb.Append('\n').Append(l.TrimEnd());
			Console.Out.WriteLine(sb.ToString());
		}
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public static class Application
	{
		public static void LoadLevel(string name)
		{
			if (Engine.SceneIndex(name) < 0) Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
			else Engine.pendingLevel = name;
		}
		public static string loadedLevelName { get { return Engine.loadedLevelName; } }
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate = -1;
		/// <summary>
		/// Only logs the address; nothing is opened.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
	}

	public static class Screen
	{
		static int Env(string name, int d) { int v; return int.TryParse(Environment.GetEnvironmentVariable(name), out v) && v > 0 ? v : d; }
		public static int width { get { return Env("SCREEN_WIDTH", 1280); } }
		public static int height { get { return Env("SCREEN_HEIGHT", 720); } }
	}

	public static class QualitySettings
	{
		internal const int defaultLevel = 3;
		internal static int level = defaultLevel;
		/// <summary>
		/// Only the stored number changes; no rendering setting follows it.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; Debug.Log("QualitySettings level " + index); }
		public static int GetQualityLevel() { return level; }
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}

	public struct LayerMask
	{
		public static int NameToLayer(string layerName) { return Engine.LayerIndex(layerName); }
	}

	public static class PlayerPrefs
	{
		public static string path = Environment.GetEnvironmentVariable("UNITY_PREFS_FILE") ?? "playerprefs.txt";
		static Dictionary<string, object> data;
		static Dictionary<string, object> D { get { if (data == null) Load(); return data; } }

		internal static void Load()
		{
			data = new Dictionary<string, object>();
			if (!File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				string[] f = line.Split('\t');
				if (f.Length != 3) continue;
				string k = Unescape(f[1]), v = Unescape(f[2]);
				if (f[0] == "i") data[k] = int.Parse(v, CultureInfo.InvariantCulture);
				else if (f[0] == "f") data[k] = float.Parse(v, CultureInfo.InvariantCulture);
				else data[k] = v;
			}
		}
		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> p in D)
			{
				string type = p.Value is int ? "i" : p.Value is float ? "f" : "s";
				string v = p.Value is float ? ((float)p.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(p.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(p.Key)).Append('\t').Append(Escape(v)).Append('\n');
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(dir);
			string tmp = path + ".tmp";
			File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
			File.Move(tmp, path, true);
		}
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) { c = s[++i]; c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c; }
				sb.Append(c);
			}
			return sb.ToString();
		}
		static T Get<T>(string key, T d) { object v; return D.TryGetValue(key, out v) && v is T ? (T)v : d; }
		public static int GetInt(string key) { return Get(key, 0); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static string GetString(string key) { return Get(key, ""); }
		public static void SetInt(string key, int value) { D[key] = value; }
		public static void SetFloat(string key, float value) { D[key] = value; }
		public static void SetString(string key, string value) { D[key] = value ?? ""; }
		public static bool HasKey(string key) { return D.ContainsKey(key); }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		internal static void Clear() { assets.Clear(); }
		/// <summary>
		/// Register does not exist in Unity, and Load here finds only what was registered with it,
		/// matching paths without regard to case. Unity's Resources.Load reads from Resources
		/// folders instead.
		/// </summary>
		public static GameObject Register(string path, Func<GameObject> build)
		{
			Engine.Mode old = Engine.mode;
			Engine.mode = Engine.Mode.Asset;
			GameObject g;
			try { g = build(); }
			finally { Engine.mode = old; }
			assets[path] = g;
			return g;
		}
		public static void Register(string path, Object asset) { assets[path] = asset; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o;
			if (!assets.TryGetValue(path, out o) || !Object.Alive(o)) return null;
			if (systemTypeInstance.IsInstanceOfType(o)) return o;
			return o is GameObject ? ((GameObject)o).GetComponent(systemTypeInstance) : null;
		}
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static void UnloadUnusedAssets() { Debug.Log("Resources.UnloadUnusedAssets"); }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
		public RequireComponent(Type t0) { m_Type0 = t0; }
		public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
	}
}
