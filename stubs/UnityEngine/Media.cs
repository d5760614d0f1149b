// Stand-in for UnityEngine rendering, sound and animation types: values kept, nothing drawn or played.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	public class Texture : Object
	{
		public int width, height;
		public float mipMapBias;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader carrying that name in this stub, unlike Unity, which returns
		/// null when no shader of that name exists.
		/// </summary>
		public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader; color = source.color; mainTexture = source.mainTexture;
			mainTextureOffset = source.mainTextureOffset; name = source.name;
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	// Like Unity, `material`/`materials` hand out this renderer's own copies of the shared materials on first use.
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];
		[NonSerialized] bool own;
		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
		}
		public Material[] materials
		{
			get
			{
				if (!own) { own = true; for (int i = 0; i < sharedMaterials.Length; i++) if (sharedMaterials[i] != null) sharedMaterials[i] = new Material(sharedMaterials[i]); }
				return sharedMaterials;
			}
			set { sharedMaterials = value ?? new Material[0]; own = true; }
		}
		public Material material
		{
			get { if (sharedMaterials.Length == 0) sharedMaterials = new Material[] { new Material((Shader)null) }; return materials[0]; }
			set { sharedMaterial = value; }
		}
		/// <summary>
		/// Visibility here is just enabled and active, unlike Unity, where it means some camera
		/// renders the object.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
	}
	public class MeshRenderer : Renderer { }
	public class ParticleRenderer : Renderer { }

	public class ParticleEmitter : Component
	{
		public float minSize = 0.1f, maxSize = 0.1f, minEnergy = 3f, maxEnergy = 3f;
		public Vector3 localVelocity, worldVelocity;
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) { }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop, playOnAwake = true;
		public float volume = 1f, pitch = 1f, minDistance = 1f;
		public void Play() { Debug.Log("AudioSource.Play " + (clip != null ? clip.name : "(no clip)") + " on " + name); }
		public void Stop() { }
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
		public void PlayOneShot(AudioClip c, float volumeScale) { Debug.Log("AudioSource.PlayOneShot " + (c != null ? c.name : "(no clip)") + " on " + name); }
		internal override void OnEngineEnable() { if (playOnAwake && clip != null) Play(); }
	}

	[Serializable]
	public class AnimationState
	{
		public string name;
		public float speed = 1f, time;
		public bool enabled;
	}

	public class Animation : Behaviour, IEnumerable
	{
		public List<AnimationState> states = new List<AnimationState>();
		public List<string> queue = new List<string>();
		/// <summary>
		/// An unknown name adds a new state here, so Play always returns true; Unity gives null for
		/// an unknown name and false when nothing can play. Play also stops every state whatever
		/// the mode, where Unity's StopSameLayer stops only that layer.
		/// </summary>
		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in states) if (s.name == name) return s;
				AnimationState n = new AnimationState { name = name };
				states.Add(n);
				return n;
			}
		}
		public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
		public bool Play(string name, PlayMode mode)
		{
			foreach (AnimationState s in states) s.enabled = false;
			queue.Clear();
			AnimationState st = this[name];
			st.enabled = true;
			return true;
		}
		public AnimationState PlayQueued(string name, QueueMode mode) { if (mode == QueueMode.PlayNow) Play(name); else queue.Add(name); return this[name]; }
		public AnimationState CrossFadeQueued(string name, float fadeLength, QueueMode mode) { return PlayQueued(name, mode); }
		public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0; } queue.Clear(); }
		public void Rewind() { foreach (AnimationState s in states) s.time = 0; }
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
