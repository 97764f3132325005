// Stand-in of the engine's rendering types (plain, headless): nothing is drawn, the frame is described as text.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Texture : Object {
		private int m_width, m_height;
		public int width => m_width;
		public int height => m_height;
		internal Texture(int width, int height) { m_width = width; m_height = height; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) : base(width, height) { }
	}

	public class Material : Object {
		public Texture mainTexture { get; set; }
		// Stand-in: the engine makes materials from shaders; a blank one here.
		public Material() { }
		public Material(Material source) { name = source.name; mainTexture = source.mainTexture; }
	}

	public class Sprite : Object {
		public Texture2D texture { get; private set; }
		// Local bounds in world units around the pivot.
		public Bounds bounds { get; private set; }

		// pivot is relative to the rect (0..1).
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
			Vector2 size = rect.size / pixelsPerUnit;
			Vector2 center = new Vector2((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y);
			return new Sprite { texture = texture, bounds = new Bounds(center, size) };
		}
	}

	public class Renderer : Component {
		public bool enabled = true;
		public int sortingOrder;
		[SerializeField] private Material m_material;
		private bool m_instanced;

		public Material sharedMaterial => m_material ?? DefaultMaterial();

		// This renderer's own copy of its material (made on first use, as the engine does).
		public Material material {
			get {
				if (!m_instanced) {
					m_material = new Material(sharedMaterial);
					if (m_material.mainTexture == null)
						m_material.mainTexture = DefaultMaterial().mainTexture;
					m_instanced = true;
				}
				return m_material;
			}
			set { m_material = value; m_instanced = true; }
		}

		internal virtual Material DefaultMaterial() => new Material();

		// World bounds; a renderer with nothing to show spans nothing at its position.
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		internal Bounds LocalBoundsAt(Vector3 center, Vector2 size) {
			Vector3 s = transform.lossyScale;
			Vector3 p = transform.position;
			return new Bounds(new Vector3(p.x + center.x * s.x, p.y + center.y * s.y, p.z),
				new Vector3(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y), 0f));
		}

		internal virtual string Describe() {
			return GetType().Name + " " + name + " at " + (Vector2)transform.position;
		}
	}

	public enum SpriteDrawMode { Simple, Sliced }

	public class SpriteRenderer : Renderer {
		[SerializeField] private Sprite m_sprite;
		public Color color = Color.white;
		public SpriteDrawMode drawMode;
		public Vector2 size;

		// Setting a sprite in the simple mode takes its size.
		public Sprite sprite {
			get { return m_sprite; }
			set {
				m_sprite = value;
				if (value != null && drawMode == SpriteDrawMode.Simple)
					size = value.bounds.size;
			}
		}

		internal override Material DefaultMaterial() => new Material { mainTexture = m_sprite != null ? m_sprite.texture : null };

		public override Bounds bounds {
			get {
				if (m_sprite == null)
					return base.bounds;
				return LocalBoundsAt(m_sprite.bounds.center, drawMode == SpriteDrawMode.Simple ? (Vector2)m_sprite.bounds.size : size);
			}
		}
	}

	public class MeshRenderer : Renderer {
		// A text mesh spans its text: 0.1 world units a character, 0.2 a line.
		public override Bounds bounds {
			get {
				TextMesh text = GetComponent<TextMesh>();
				if (text == null || string.IsNullOrEmpty(text.text))
					return base.bounds;
				string[] lines = text.text.Split('\n');
				int longest = 0;
				foreach (string line in lines)
					longest = Math.Max(longest, line.Length);
				return LocalBoundsAt(Vector3.zero, new Vector2(longest * 0.1f, lines.Length * 0.2f));
			}
		}

		internal override string Describe() {
			TextMesh text = GetComponent<TextMesh>();
			if (text == null)
				return base.Describe();
			return "Text \"" + text.text + "\" color " + text.color + " at " + (Vector2)transform.position;
		}
	}

	public class TrailRenderer : Renderer { }

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component {
		public string text = string.Empty;
		public Color color = Color.white;
		public int fontSize;
	}

	public class Camera : Behaviour {
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public int targetDisplay;
		public int cullingMask = -1;

		// Width over height of the camera's part of the screen.
		public float aspect => Screen.width * rect.width / (Screen.height * rect.height);

		// The first enabled camera in the scene.
		public static Camera main {
			get {
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
					if (c.enabled)
						return c;
				return null;
			}
		}

		public Vector3 ViewportToWorldPoint(Vector3 v) {
			Vector3 local = new Vector3((v.x - 0.5f) * 2f * orthographicSize * aspect, (v.y - 0.5f) * 2f * orthographicSize, v.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 p) {
			float w = Screen.width, h = Screen.height;
			return ViewportToWorldPoint(new Vector3((p.x - rect.x * w) / (rect.width * w), (p.y - rect.y * h) / (rect.height * h), p.z));
		}
	}

	public class AnimationClip : Object {
		// Stand-in: settable, as the engine computes it from the clip's curves.
		public float length { get; set; }
	}

	public class TextAsset : Object {
		public string text { get; }
		public TextAsset(string text) { this.text = text; }
	}

	public static class GUI {
		public static Color color = Color.white;
	}

	public static class GUILayout {
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void Label(string text) { Engine.AddDrawn("GUI: " + text); }
		public static Vector2 BeginScrollView(Vector2 scrollPosition) => scrollPosition;
		public static void EndScrollView() { }
	}

	internal static class Rendering {
		// One line per enabled renderer of an active object.
		internal static void Describe(List<string> lines) {
			foreach (Renderer r in Object.FindObjectsOfType<Renderer>())
				if (r.enabled)
					lines.Add(r.Describe());
		}
	}
}
