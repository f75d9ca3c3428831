// Stand-in for the game engine's camera, renderers, meshes, materials and audio, written for this project
// so the game's scripts run under plain .NET. Cameras project between world, viewport and screen for
// real; renderers hold what they are given and nothing is drawn; an AudioSource that starts a clip
// prints a line naming it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine {
	public class Camera : Behaviour {
		[SerializeField] bool m_Orthographic = true;
		[SerializeField] float m_OrthographicSize = 5f, m_FieldOfView = 60f, m_Near = 0.3f, m_Far = 1000f;

		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float nearClipPlane { get { return m_Near; } set { m_Near = value; } }
		public float farClipPlane { get { return m_Far; } set { m_Far = value; } }
		/// <summary>
		/// aspect always follows Screen and cannot be set, and the pixel sizes are always the whole
		/// screen, unlike Unity, where a camera's aspect can be overridden and its pixel size
		/// follows its viewport rect.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public RenderTexture targetTexture { get; set; }
		/// <summary>Renders the view into the target texture once; nothing is drawn.</summary>
		public void Render() { }

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main {
			get {
				foreach (GameObject go in Player.LiveObjects())
					if (go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
				return null;
			}
		}

		// Half the view's size at a distance in front of the camera.
		Vector2 HalfSize(float depth) {
			float h = m_Orthographic ? m_OrthographicSize : depth * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 ViewportToWorldPoint(Vector3 p) {
			Vector2 half = HalfSize(p.z);
			var local = new Vector3((p.x * 2f - 1f) * half.x, (p.y * 2f - 1f) * half.y, p.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToViewportPoint(Vector3 p) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			Vector2 half = HalfSize(local.z);
			return new Vector3((local.x / half.x + 1f) * 0.5f, (local.y / half.y + 1f) * 0.5f, local.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
		public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z); }
		public Ray ScreenPointToRay(Vector3 p) {
			Vector3 near = ScreenToWorldPoint(new Vector3(p.x, p.y, m_Near));
			return new Ray(near, m_Orthographic ? transform.forward : near - transform.position);
		}

		// Whether any part of world bounds lies inside the view between the clip planes.
		internal bool Sees(Bounds b) {
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
			for (int i = 0; i < 8; i++) {
				var corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
				Vector3 v = WorldToViewportPoint(corner);
				if (!m_Orthographic && v.z <= 0f) v = new Vector3(0.5f, 0.5f, v.z);
				minX = Mathf.Min(minX, v.x); maxX = Mathf.Max(maxX, v.x);
				minY = Mathf.Min(minY, v.y); maxY = Mathf.Max(maxY, v.y);
				maxZ = Mathf.Max(maxZ, v.z);
			}
			return maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f && maxZ >= m_Near;
		}
	}

	public class Renderer : Component {
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_SharedMaterial;
		Material m_Material;
		internal bool m_WasVisible;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; m_Material = null; } }
		/// <summary>The renderer's own copy of its shared material, made on first use.</summary>
		public Material material {
			get {
				// The copy keeps the shared material's name, unlike Unity, which adds "
				// (Instance)" to the name of the copy it makes.
				if (!m_Material && m_SharedMaterial) m_Material = new Material(m_SharedMaterial);
				return m_Material ? m_Material : m_SharedMaterial;
			}
			set { m_SharedMaterial = m_Material = value; }
		}
		public bool receiveShadows { get; set; }
		public ShadowCastingMode shadowCastingMode { get; set; }

		public virtual Bounds bounds {
			get {
				MeshFilter filter = GetComponent<MeshFilter>();
				Mesh mesh = filter ? filter.sharedMesh : null;
				return mesh ? TransformBounds(mesh.bounds, transform.localToWorldMatrix) : new Bounds(transform.position, Vector3.zero);
			}
		}
		/// <summary>
		/// Only Camera.main is tested, by the renderer's bounds against its view, unlike Unity,
		/// where isVisible is true when any camera, scene views included, renders the renderer.
		/// </summary>
		public bool isVisible { get { return IsSeenBy(Camera.main); } }
		bool IsSeenBy(Camera cam) { return m_Enabled && gameObject.activeInHierarchy && cam && cam.Sees(bounds); }

		internal static Bounds TransformBounds(Bounds local, Matrix4x4 m) {
			var result = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				result.Encapsulate(m.MultiplyPoint3x4(new Vector3(
					(i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
			return result;
		}

		// Sends OnBecameVisible and OnBecameInvisible when a renderer's visibility changes.
		internal static void UpdateVisibility() {
			Camera cam = Camera.main;
			foreach (GameObject go in Player.LiveObjects())
				foreach (Renderer r in go.GetComponents<Renderer>()) {
					bool visible = r.IsSeenBy(cam);
					if (visible == r.m_WasVisible) continue;
					r.m_WasVisible = visible;
					foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
						if (mb.m_Awoken) Player.SendMessage(mb, visible ? "OnBecameVisible" : "OnBecameInvisible");
				}
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer {
		[SerializeField] Vector3[] m_Positions = new Vector3[0];
		public bool useWorldSpace { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public void SetVertexCount(int count) { System.Array.Resize(ref m_Positions, count); }
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public override Bounds bounds {
			get {
				Matrix4x4 m = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
				var b = new Bounds(m_Positions.Length > 0 ? m.MultiplyPoint3x4(m_Positions[0]) : transform.position, Vector3.zero);
				foreach (Vector3 p in m_Positions) b.Encapsulate(m.MultiplyPoint3x4(p));
				return b;
			}
		}
	}

	// Holds the particles it is given; Play and Stop only switch it on and off (nothing is emitted or drawn).
	public class ParticleSystem : Component {
		public struct Particle {
			public Vector3 position { get; set; }
		}

		[SerializeField] Color m_StartColor = Color.white;
		Particle[] m_Particles = new Particle[0];

		public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
		public bool isPlaying { get; private set; }
		public int particleCount { get { return m_Particles.Length; } }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public int GetParticles(Particle[] particles) {
			int n = Math.Min(particles.Length, m_Particles.Length);
			Array.Copy(m_Particles, particles, n);
			return n;
		}
		public void SetParticles(Particle[] particles, int size) {
			m_Particles = new Particle[size];
			Array.Copy(particles, m_Particles, size);
		}
	}

	public class ParticleSystemRenderer : Renderer { }

	public class MeshFilter : Component {
		[SerializeField] Mesh m_Mesh;
		Mesh m_Instance;
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
		/// <summary>The filter's own copy of its shared mesh, made on first use (then also its shared mesh).</summary>
		public Mesh mesh {
			get {
				if (m_Mesh && m_Mesh != m_Instance) {
					m_Instance = Instantiate(m_Mesh);
					m_Instance.name = m_Mesh.name + " Instance";
					m_Mesh = m_Instance;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}

	public class Mesh : Object {
		[SerializeField] Vector3[] m_Vertices = new Vector3[0];
		[SerializeField] int[] m_Triangles = new int[0];
		[SerializeField] Vector2[] m_UV = new Vector2[0];
		[SerializeField] Bounds m_Bounds;

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
		/// <summary>
		/// Triangle indices are stored without any check against the vertex count, and the bounds
		/// are left as they were, unlike Unity, which rejects out-of-range indices and recalculates
		/// the bounds when triangles are assigned.
		/// </summary>
		public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])value.Clone(); } }
		public int vertexCount { get { return m_Vertices.Length; } }
		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
		public void Clear() { m_Vertices = new Vector3[0]; m_Triangles = new int[0]; m_UV = new Vector2[0]; m_Bounds = new Bounds(); }
		public void RecalculateBounds() {
			if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
			var b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
			m_Bounds = b;
		}
	}

	public class Material : Object {
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] Texture m_MainTexture;
		readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		Material() { }
		public Material(Shader shader) { name = shader.name; }
		public Material(Material source) {
			name = source.name;
			m_Color = source.m_Color;
			m_MainTexture = source.m_MainTexture;
			foreach (var pair in source.m_Properties) m_Properties[pair.Key] = pair.Value;
		}
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public Texture mainTexture { get { return m_MainTexture; } set { m_MainTexture = value; } }
		/// <summary>
		/// Only _Color, _MainTex and names already set count as properties, whatever the shader,
		/// unlike Unity, where the shader defines them.
		/// </summary>
		public bool HasProperty(string name) { return name == "_Color" || name == "_MainTex" || m_Properties.ContainsKey(name); }
		public Color GetColor(string name) { return name == "_Color" ? m_Color : m_Properties.TryGetValue(name, out object v) ? (Color)v : Color.clear; }
		public void SetColor(string name, Color value) { if (name == "_Color") m_Color = value; else m_Properties[name] = value; }
		public int GetInt(string name) { return m_Properties.TryGetValue(name, out object v) ? (int)v : 0; }
		public void SetInt(string name, int value) { m_Properties[name] = value; }
	}

	public sealed class Shader : Object {
		/// <summary>
		/// A shader of any name is made, unlike Unity, where Find gives null for a shader it does
		/// not know.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public sealed class AudioClip : Object {
		[SerializeField] float m_Length;
		public float length { get { return m_Length; } }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, m_Length = (float)lengthSamples / frequency };
		}
	}

	public class AudioBehaviour : Behaviour { }

	public class AudioSource : AudioBehaviour {
		[SerializeField] AudioClip m_Clip;
		[SerializeField] bool m_Loop;
		[SerializeField] float m_Volume = 1f, m_Pitch = 1f;
		double m_Start = double.MaxValue;
		bool m_Playing;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		/// <summary>
		/// time counts seconds since the start, including any delay, so it is negative while the
		/// delay runs; it is not scaled by pitch and is not wrapped or capped at the clip's length,
		/// unlike Unity, where it is the playback position within the clip.
		/// </summary>
		public float time { get { return m_Playing ? Time.time - (float)m_Start : 0f; } }
		public bool isPlaying {
			get {
				if (!m_Playing || !m_Clip || Time.time < m_Start) return false;
				return m_Loop || Time.time < m_Start + m_Clip.length / Mathf.Max(Mathf.Abs(m_Pitch), 0.01f);
			}
		}

		public void Play() { PlayDelayed(0f); }
		public void PlayDelayed(float delay) {
			if (!m_Clip) return;
			m_Playing = true;
			m_Start = Time.time + delay;
			AudioClip c = m_Clip;
			if (delay <= 0f) Player.Log("sound " + c.name);
			else Player.Schedule(delay, this, () => { if (m_Playing && m_Clip == c) Player.Log("sound " + c.name); });
		}
		public void Stop() { m_Playing = false; }
	}
}
