// Stand-in for the Unity player loop (host API): scenes, object lifecycle, frame loop, coroutines, invokes, messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal enum Mode { Normal, Loading, Asset }
		internal static Mode mode;
		public static float frameTime = 1f / 60f;
		public static int frameCount;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> pendingDestroys = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static readonly Dictionary<string, int> layers = new Dictionary<string, int>();
		internal static string pendingLevel, loadedLevelName = "";
		static long seq;

		class Invocation { public MonoBehaviour owner; public string name; public double time; public float rate; public bool dead; }

		// ---- host API ----
		public static void RegisterLayer(string name, int index) { layers[name] = index; }
		internal static int LayerIndex(string name) { int i; return layers.TryGetValue(name, out i) ? i : -1; }

		public static void Reset()
		{
			foreach (GameObject go in objects) { go.destroyed = true; foreach (Component c in go.comps) c.destroyed = true; }
			objects.Clear(); components.Clear(); behaviours.Clear(); pendingDestroys.Clear(); coroutines.Clear(); invokes.Clear(); scenes.Clear();
			Physics.Clear();
			global::StandIns.Reset();
			Resources.Clear();
			Time.Clear();
			frameCount = 0;
			mode = Mode.Normal;
			pendingLevel = null;
			loadedLevelName = "";
			Random.InitState(Environment.TickCount);
			PlayerPrefs.Load();
			AudioListener.volume = 1f;
			QualitySettings.level = QualitySettings.defaultLevel;
			Application.targetFrameRate = -1;
		}

		public static void RegisterScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }
		internal static int SceneIndex(string name) { return scenes.FindIndex(s => string.Equals(s.Key, name, StringComparison.OrdinalIgnoreCase)); }

		public static void LoadScene(string name)
		{
			int idx = SceneIndex(name);
			if (idx < 0) { Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings."); return; }
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && !go.isAsset && go.tr.parentT == null && !go.dontDestroy) DestroyNow(go);
			loadedLevelName = scenes[idx].Key;
			Mode old = mode;
			mode = Mode.Loading;
			try { scenes[idx].Value(); }
			finally { mode = old; }
			foreach (Component c in components.ToArray())
				if (!c.destroyed && c.go.live)
				{
					if (!c.awoken) AwakeEnable(c);
					else if (c is Behaviour && ((Behaviour)c).enabledFlag) Enable((Behaviour)c);
				}
			SendAll("OnLevelWasLoaded", idx, true);
		}

		public static void Frame()
		{
			frameCount++;
			Time.BeginFrame(frameTime);
			foreach (MonoBehaviour b in Behaviours()) if (Runs(b) && !b.started) Start(b);
			while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-7)
			{
				Time.fixedNow += Time.fixedDeltaTime;
				Time.inFixed = true;
				try
				{
					foreach (MonoBehaviour b in Behaviours()) if (b.started && Has(b, "FixedUpdate") && Runs(b)) Message(b, "FixedUpdate", null, false);
					Physics.Step(Time.fixedDeltaTime);
					Resume(Coroutine.Wait.Fixed);
				}
				finally { Time.inFixed = false; }
			}
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.started ? !Has(b, "Update") || !Runs(b) : !Runs(b)) continue;
				if (!b.started) { Start(b); if (!Runs(b)) continue; }
				Message(b, "Update", null, false);
			}
			Resume(Coroutine.Wait.Frame);
			RunInvokes();
			foreach (MonoBehaviour b in Behaviours()) if (b.started && Has(b, "LateUpdate") && Runs(b)) Message(b, "LateUpdate", null, false);
			Resume(Coroutine.Wait.EndOfFrame);
			foreach (Object d in pendingDestroys.ToArray()) { pendingDestroys.Remove(d); DestroyNow(d); }
			if (pendingLevel != null) { string l = pendingLevel; pendingLevel = null; LoadScene(l); }
		}

		public static void Run(float seconds) { for (float t = 0; t < seconds - 1e-6f; t += frameTime) Frame(); }
		public static bool RunUntil(Func<bool> cond, float maxSeconds)
		{
			for (float t = 0; !cond() && t < maxSeconds - 1e-6f; t += frameTime) Frame();
			return cond();
		}
		public static void Quit() { SendAll("OnApplicationQuit", null, false); PlayerPrefs.Save(); }
		public static void Pause(bool paused) { SendAll("OnApplicationPause", paused, true); }

		// ---- lifecycle ----
		static MonoBehaviour[] Behaviours()
		{
			return behaviours.ToArray();
		}
		static bool Has(MonoBehaviour b, string method) { return Methods(b.GetType(), method).Length > 0; }
		static bool Runs(MonoBehaviour b) { return !b.destroyed && b.enabledFlag && b.awoken && b.go.live; }
		static void Start(MonoBehaviour b) { b.started = true; Message(b, "Start", null, false); }
		static void SendAll(string m, object arg, bool hasArg)
		{
			foreach (MonoBehaviour b in Behaviours()) if (!b.destroyed && b.go.live) Message(b, m, arg, hasArg);
		}
		internal static void RegisterComponent(Component c)
		{
			components.Add(c);
			if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			if (!c.go.isAsset) Physics.Register(c);
		}
		internal static void AwakeEnable(Component c)
		{
			if (c.awoken || c.destroyed) return;
			c.awoken = true;
			if (c is MonoBehaviour) Message(c, "Awake", null, false);
			if (c is Behaviour && !c.destroyed && ((Behaviour)c).enabledFlag && c.go.live) Enable((Behaviour)c);
		}
		internal static void Enable(Behaviour b) { if (b.onEnabled) return; b.onEnabled = true; b.OnEngineEnable(); if (b is MonoBehaviour) Message(b, "OnEnable", null, false); }
		internal static void Disable(Behaviour b) { if (!b.onEnabled) return; b.onEnabled = false; b.OnEngineDisable(); if (b is MonoBehaviour) Message(b, "OnDisable", null, false); }

		internal static void Subtree(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform t in go.tr.children) if (!t.destroyed) Subtree(t.go, into);
		}
		internal static void ChangeActivation(GameObject go, Action change)
		{
			List<GameObject> sub = new List<GameObject>();
			Subtree(go, sub);
			bool[] before = new bool[sub.Count];
			for (int i = 0; i < sub.Count; i++) before[i] = sub[i].live;
			change();
			for (int i = 0; i < sub.Count; i++)
			{
				GameObject g = sub[i];
				if (g.destroyed || before[i] == g.live) continue;
				foreach (Component c in g.comps.ToArray())
				{
					if (c.destroyed) continue;
					if (!before[i])
					{
						if (!c.awoken) { if (mode == Mode.Normal) AwakeEnable(c); }
						else if (c is Behaviour && ((Behaviour)c).enabledFlag) Enable((Behaviour)c);
					}
					else
					{
						if (c is Behaviour) Disable((Behaviour)c);
						if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, null, null);
					}
				}
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (!Object.Alive(o)) return;
			GameObject go = o as GameObject;
			Component comp = o as Component;
			if (go == null && comp == null) { o.destroyed = true; return; }
			if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			List<GameObject> sub = new List<GameObject>();
			if (go != null) Subtree(go, sub);
			List<Component> all = new List<Component>();
			if (go == null) all.Add(comp);
			foreach (GameObject g in sub) all.AddRange(g.comps);
			foreach (Component c in all.ToArray()) if (c is Behaviour && !c.destroyed && c.go.live) Disable((Behaviour)c);
			foreach (Component c in all.ToArray()) if (c is MonoBehaviour && !c.destroyed && c.awoken) Message(c, "OnDestroy", null, false);
			foreach (Component c in all)
			{
				c.destroyed = true;
				components.Remove(c);
				if (c is MonoBehaviour) behaviours.Remove((MonoBehaviour)c);
				Physics.Unregister(c);
				if (c is MonoBehaviour) { StopCoroutines((MonoBehaviour)c, null, null); CancelInvoke((MonoBehaviour)c, null); }
			}
			if ((object)comp != null) { comp.go.comps.Remove(comp); return; }
			foreach (GameObject g in sub) { g.destroyed = true; objects.Remove(g); }
			if (go.tr.parentT != null) go.tr.parentT.children.Remove(go.tr);
		}

		// ---- messages by name ----
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
		static MethodInfo[] Methods(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!methodCache.TryGetValue(type, out byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] r;
			if (byName.TryGetValue(name, out r)) return r;
			List<MethodInfo> l = new List<MethodInfo>();
			List<MethodInfo> bases = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 && !bases.Contains(m.GetBaseDefinition()))
					{ l.Add(m); bases.Add(m.GetBaseDefinition()); }
			return byName[name] = l.ToArray();
		}
		static bool Fits(Type p, object arg) { return arg == null ? !p.IsValueType || Nullable.GetUnderlyingType(p) != null : p.IsInstanceOfType(arg); }
		internal static MethodInfo FindMethod(Type type, string name, object arg, bool hasArg)
		{
			MethodInfo zero = null;
			foreach (MethodInfo m in Methods(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (zero == null) zero = m; }
				else if (hasArg && Fits(ps[0].ParameterType, arg)) return m;
			}
			return zero;
		}
		internal static object Invoke(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}
		// Calls `name` on one component; true if it has a method of that name (called, or refused with an error).
		internal static bool Message(Component c, string name, object arg, bool hasArg)
		{
			MethodInfo[] ms = Methods(c.GetType(), name);
			if (ms.Length == 0) return false;
			MethodInfo m = FindMethod(c.GetType(), name, arg, hasArg);
			if (m == null)
			{
				Debug.LogError("Failed to call function " + name + " of class " + c.GetType().Name + "\nCalling function " + name
					+ (hasArg ? " with a parameter of type " + (arg == null ? "null" : arg.GetType().Name) + " that does not fit." : " with no parameters but the function requires 1."));
				return true;
			}
			object r = Invoke(c, m, m.GetParameters().Length == 1 ? new object[] { arg } : null);
			if (r is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)r, null);
			return true;
		}
		internal static bool SendMessage(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
		{
			if (!Object.Alive(go) || !go.live) return false;
			bool any = false;
			foreach (Component c in go.comps.ToArray())
				if (c is MonoBehaviour && !c.destroyed && Message(c, name, arg, hasArg)) any = true;
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
			return any;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator e, string name)
		{
			if (e == null) return null;
			if (b.destroyed || !b.go.live)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + b.go.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = b, routine = e, methodName = name };
			coroutines.Add(co);
			Step(co);
			return co;
		}
		static void Step(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (co.done) return;
			if (!more) { Finish(co); return; }
			object y = co.routine.Current;
			co.frame = frameCount;
			co.seq = ++seq;
			co.waitFor = null;
			if (y is WaitForSeconds) { co.wait = Coroutine.Wait.Seconds; co.until = Time.timeD + ((WaitForSeconds)y).seconds; }
			else if (y is WaitForFixedUpdate) co.wait = Coroutine.Wait.Fixed;
			else if (y is WaitForEndOfFrame) co.wait = Coroutine.Wait.EndOfFrame;
			else if (y is Coroutine && !((Coroutine)y).done) { co.wait = Coroutine.Wait.Routine; co.waitFor = (Coroutine)y; }
			else co.wait = Coroutine.Wait.Frame;
		}
		static void Finish(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
			foreach (Coroutine w in coroutines.ToArray())
				if (!w.done && w.wait == Coroutine.Wait.Routine && w.waitFor == co) Step(w);
		}
		static void Resume(Coroutine.Wait kind)
		{
			long limit = seq;
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.seq > limit) continue;
				if (kind == Coroutine.Wait.Frame)
				{
					if (co.frame >= frameCount) continue;
					if (co.wait == Coroutine.Wait.Seconds ? Time.timeD < co.until - 1e-9 : co.wait != Coroutine.Wait.Frame) continue;
				}
				else if (co.wait != kind) continue;
				Step(co);
			}
		}
		internal static void StopCoroutines(MonoBehaviour b, string name, IEnumerator routine)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (ReferenceEquals(co.owner, b) && (name == null ? routine == null || co.routine == routine : co.methodName == name))
				{ co.done = true; coroutines.Remove(co); }
		}

		// ---- Invoke family ----
		internal static void AddInvoke(MonoBehaviour b, string name, float time, float rate)
		{
			invokes.Add(new Invocation { owner = b, name = name, time = Time.timeD + time, rate = rate });
		}
		internal static void CancelInvoke(MonoBehaviour b, string name)
		{
			foreach (Invocation i in invokes.ToArray())
				if (ReferenceEquals(i.owner, b) && (name == null || i.name == name)) { i.dead = true; invokes.Remove(i); }
		}
		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				for (int n = 0; !i.dead && i.time <= Time.timeD + 1e-9 && n < 100; n++)
				{
					if (!Object.Alive(i.owner)) { i.dead = true; invokes.Remove(i); break; }
					if (i.rate > 0) i.time += i.rate;
					else { i.dead = true; invokes.Remove(i); }
					if (!Message(i.owner, i.name, null, false))
						Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
				}
			}
		}
	}
}
