// Stand-in for UnityEngine.GameObject, Component and Behaviour: components, activation, messages by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal Transform tr;
		internal readonly List<Component> comps = new List<Component>();
		internal bool selfActive = true, isAsset, dontDestroy;
		public int layer;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			isAsset = Engine.mode == Engine.Mode.Asset;
			Engine.objects.Add(this);
			tr = (Transform)AddRaw(typeof(Transform));
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return tr; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy
		{
			get
			{
				// Reading activeInHierarchy on a destroyed object gives false in this stub, while
				// Unity throws a MissingReferenceException.
				if (destroyed) return false;
				for (Transform t = tr; t != null; t = t.parentT) if (!t.go.selfActive) return false;
				return true;
			}
		}
		internal bool live { get { return !isAsset && activeInHierarchy; } }
		public void SetActive(bool value)
		{
			// Calling SetActive on a destroyed object does nothing in this stub, while Unity
			// throws a MissingReferenceException.
			if (destroyed || value == selfActive) return;
			Engine.ChangeActivation(this, delegate { selfActive = value; });
		}

		internal Component AddRaw(Type t)
		{
			Component c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			comps.Add(c);
			Engine.RegisterComponent(c);
			return c;
		}
		public Component AddComponent(Type t)
		{
			// Only the first two types of each RequireComponent are added here. Unity's attribute
			// can name a third type, and Unity adds that one too.
			foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new Type[] { rc.m_Type0, rc.m_Type1 })
					if (req != null && GetComponent(req) == null) AddComponent(req);
			Component c = AddRaw(t);
			if (Engine.mode == Engine.Mode.Normal && live) Engine.AwakeEnable(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type t)
		{
			foreach (Component c in comps) if (!c.destroyed && t.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { return Cast<T>(Collect(typeof(T), false, false, false)); }
		public Component GetComponentInChildren(Type t) { List<Component> l = Collect(t, true, false, true); return l.Count > 0 ? l[0] : null; }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Cast<T>(Collect(typeof(T), true, includeInactive, false)); }

		internal List<Component> Collect(Type t, bool children, bool includeInactive, bool first)
		{
			List<Component> r = new List<Component>();
			if (children && !includeInactive && !activeInHierarchy) return r;
			Collect(t, children, includeInactive, first, r);
			return r;
		}
		void Collect(Type t, bool children, bool includeInactive, bool first, List<Component> r)
		{
			if (children && !includeInactive && !selfActive) return;
			foreach (Component c in comps)
				if (!c.destroyed && t.IsInstanceOfType(c)) { r.Add(c); if (first) return; }
			if (children) foreach (Transform ch in tr.children) { ch.go.Collect(t, true, includeInactive, first, r); if (first && r.Count > 0) return; }
		}
		static T[] Cast<T>(List<Component> l) { T[] r = new T[l.Count]; for (int i = 0; i < r.Length; i++) r[i] = (T)(object)l[i]; return r; }

		public void SendMessage(string methodName) { Engine.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Engine.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Engine.SendMessage(this, methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine.SendMessage(this, methodName, value, true, options); }
		public void BroadcastMessage(string methodName, object value) { Broadcast(methodName, value, true, SendMessageOptions.RequireReceiver); }
		void Broadcast(string m, object v, bool hasArg, SendMessageOptions o)
		{
			List<GameObject> all = new List<GameObject>();
			Engine.Subtree(this, all);
			bool any = false;
			foreach (GameObject g in all) any |= Engine.SendMessage(g, m, v, hasArg, SendMessageOptions.DontRequireReceiver);
			if (!any && o == SendMessageOptions.RequireReceiver && live) Debug.LogError("BroadcastMessage " + m + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (!go.live || go.name != path[0] || (path.Length > 1 && go.tr.parentT != null)) continue;
				if (path.Length == 1) return go;
				Transform t = go.tr.Find(string.Join("/", path, 1, path.Length - 1));
				if (t != null && t.go.live) return t.go;
			}
			return null;
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		[NonSerialized] internal bool awoken, started;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.tr; } }
		public override string name { get { return go.name; } set { go.name = value; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }

		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public Collider collider { get { return go.collider; } }
		public Renderer renderer { get { return go.renderer; } }
		public Camera camera { get { return go.camera; } }
	}

	public class Behaviour : Component
	{
		[NonSerialized] internal bool enabledFlag = true, onEnabled;
		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (value == enabledFlag) return;
				enabledFlag = value;
				if (destroyed || !awoken || !go.live) return;
				if (value) Engine.Enable(this); else Engine.Disable(this);
			}
		}
		internal virtual void OnEngineEnable() { }
		internal virtual void OnEngineDisable() { }
	}
}
