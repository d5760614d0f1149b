// Stand-in for UnityEngine.Object: Unity's null, Instantiate (deep copy of a GameObject tree), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Unity's null, Instantiate and Destroy are imitated in managed code. A destroyed object
	/// compares equal to null, Destroy only queues the object in Engine, and Instantiate rebuilds
	/// the GameObject tree before copying component fields by reflection.
	/// </summary>
	public class Object
	{
		static int nextId;
		[NonSerialized] internal int id = ++nextId;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objName = "";
		public virtual string name { get { return objName; } set { objName = value; } }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal static bool Alive(Object o) { return (object)o != null && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool la = Alive(a), lb = Alive(b);
			return la && lb ? ReferenceEquals(a, b) : la == lb;
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && !Alive(this)); }
		public override int GetHashCode() { return id; }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, false, Vector3.zero, Quaternion.identity); }

		public static void Destroy(Object obj)
		{
			if (!Alive(obj)) return;
			Engine.pendingDestroys.Add(obj);
		}
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).go : null);
			if (Alive(go)) go.transform.root.gameObject.dontDestroy = true;
		}
		public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { Object[] all = FindObjectsOfType(typeof(T)); T[] r = new T[all.Length]; Array.Copy(all, r, all.Length); return r; }
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> r = new List<Object>();
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (!go.live) continue;
				if (type.IsInstanceOfType(go)) r.Add(go);
				foreach (Component c in go.comps) if (!c.destroyed && type.IsInstanceOfType(c)) r.Add(c);
			}
			return r.ToArray();
		}

		// ---- Instantiate: copy the tree, then every field, re-pointing references that lead inside the tree ----
		static Object Clone(Object original, bool placed, Vector3 pos, Quaternion rot)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).go : null);
			if (src == null)
			{
				// A non-GameObject asset is only shallow-copied here, so its reference fields stay
				// shared with the original, whereas Unity copies the serialized data.
				Object copy = (Object)original.MemberwiseClone();
				copy.id = ++nextId;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CopyTree(src, null, map, pairs);
			root.name = src.name + "(Clone)";
			Transform rt = root.transform;
			rt.localPosition = placed ? pos : src.transform.position;
			rt.localRotation = placed ? rot : src.transform.rotation;
			rt.localScale = src.transform.localScale;
			foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, p.Key.GetType(), map);
			if (Engine.mode == Engine.Mode.Normal)
				foreach (KeyValuePair<Component, Component> p in pairs) if (p.Value.go.live) Engine.AwakeEnable(p.Value);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject g = new GameObject(src.name);
			g.layer = src.layer;
			g.selfActive = src.selfActive;
			map[src] = g;
			map[src.transform] = g.transform;
			Transform t = g.transform, st = src.transform;
			if (parent != null) { t.parentT = parent; parent.children.Add(t); }
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			foreach (Component c in src.comps.ToArray())
			{
				if (c.destroyed || c is Transform) continue;
				Component n = g.AddRaw(c.GetType());
				if (c is Behaviour) ((Behaviour)n).enabledFlag = ((Behaviour)c).enabledFlag;
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform ch in st.children.ToArray()) if (!ch.destroyed) CopyTree(ch.go, t, map, pairs);
			return g;
		}

		static void CopyFields(object src, object dst, Type t, Dictionary<object, object> map)
		{
			// Unlike Unity, which copies only serialized fields, this copies every instance field
			// not marked NonSerialized, private fields without SerializeField included. Objects of
			// classes that are not Serializable, and dictionaries, end up shared with the original
			// instead of being reset in the clone.
			for (; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(dst, MapValue(f.GetValue(src), map));
		}

		static object MapValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			object m;
			if (v is Object) return map.TryGetValue(v, out m) ? m : v;
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate) return v;
			if (map.TryGetValue(v, out m)) return m;
			if (v is Array)
			{
				Array a = (Array)v;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = n;
				for (int i = 0; i < a.Length; i++) n.SetValue(MapValue(a.GetValue(i), map), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				map[v] = n;
				foreach (object e in (IList)v) n.Add(MapValue(e, map));
				return n;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
			{
				object n = RuntimeHelpers.GetUninitializedObject(t);
				map[v] = n;
				CopyFields(v, n, t, map);
				return n;
			}
			return v;
		}
	}
}
