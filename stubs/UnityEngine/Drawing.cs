// Stand-in for Unity's drawing and sound objects: no renderer and no sound device here, so they hold state only.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Camera : Behaviour {
		[SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
		public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
	}

	public static class RenderSettings {
		public static Color fogColor { get; set; } = Color.gray;
	}

	// Shader properties by name; "_Color" starts white, unset colours and floats read as zero, texture scales as one.
	public class Material : Object {
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color> { { "_Color", Color.white } };
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Material() { name = "Material"; }
		public Material(Material source) {
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
			scales = new Dictionary<string, Vector2>(source.scales);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { return colors.TryGetValue(name, out var v) ? v : default(Color); }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return floats.TryGetValue(name, out var v) ? v : 0; }
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public Texture GetTexture(string name) { return textures.TryGetValue(name, out var v) ? v : null; }
		public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }
		public Vector2 GetTextureScale(string name) { return scales.TryGetValue(name, out var v) ? v : Vector2.one; }
	}

	public class Renderer : Component {
		[SerializeField] Material m_Material;
		[NonSerialized] bool instanced;
		// As in Unity, the first use of material gives this renderer its own copy of the shared one.
		public Material material {
			get {
				if (!instanced) {
					m_Material = m_Material != null ? new Material(m_Material) : new Material();
					instanced = true;
				}
				return m_Material;
			}
		}
	}

	public sealed class MeshRenderer : Renderer {}

	public sealed class SpriteRenderer : Renderer {
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public class Texture : Object {
		internal int w;
		public virtual int width { get { return w; } }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) { w = width; name = ""; }

		// Reads the width from a PNG's header; other data gives Unity's 8x8 "bad image" texture and false.
		public bool LoadImage(byte[] data) {
			byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			bool png = data != null && data.Length >= 24 && data.AsSpan(0, 8).SequenceEqual(sig) && data[12] == 'I' && data[13] == 'H' && data[14] == 'D' && data[15] == 'R';
			if (!png) { w = 8; return false; }
			w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
			return true;
		}
	}

	public sealed class Sprite : Object {
		Sprite() {}
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			return new Sprite { name = "" };
		}
	}

	public sealed class ParticleSystem : Component {
		// Nothing is drawn here.
		public void Play(bool withChildren = true) {}
	}

	public enum FontStyle { Normal }

	public sealed class Font : Object {
		// Glyphs asked for, by size and style (there is no glyph atlas to fill).
		readonly HashSet<(char, int, FontStyle)> requested = new HashSet<(char, int, FontStyle)>();
		public Font() { name = "Font"; }
		public Font(string name) { this.name = name; }
		public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) {
			foreach (var c in characters) requested.Add((c, size, style));
		}
	}

	public sealed class AudioClip : Object {}

	public enum FFTWindow { Rectangular }

	// No sound device: time runs by the frames' unscaled time while playing and not paused, on an active object.
	// There are no clips, so it plays on without end.
	public sealed class AudioSource : Behaviour {
		static readonly List<AudioSource> all = new List<AudioSource>();
		[SerializeField] float m_Pitch = 1;
		[NonSerialized] bool playing, paused;
		[NonSerialized] float position;

		public AudioSource() { all.Add(this); }

		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		public bool isPlaying { get { return playing && !paused; } }
		public float time { get { return position; } }

		public void Play() { position = 0; playing = true; paused = false; }
		public void Stop() { playing = false; paused = false; position = 0; }
		public void Pause() { paused = true; }
		public void UnPause() { paused = false; }
		public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }

		internal static void Tick(float dt) {
			all.RemoveAll(a => a.destroyed || a.go is not null && a.go.destroyed);
			foreach (var a in all) {
				if (!a.playing || a.paused || a.go == null || !a.enabled || a.go.isPrefab || !a.go.activeInHierarchy) continue;
				a.position += dt;
			}
		}
	}
}
