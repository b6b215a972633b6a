// Part of the engine stand-in: rendering (renderers, materials, textures, camera, screen, text, particles, GUI).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static Dictionary<string, Shader> found = new Dictionary<string, Shader>();

		/// <summary>
		/// Never returns null here: an unknown name gets a new Shader cached under it, unlike
		/// Unity, which returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if(!found.TryGetValue(name, out s) || s == null) found[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		internal Renderer owner;

		public Material(Shader shader) { this.shader = shader; name = ""; }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}

		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 v;
			return offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] mats = new Material[0];

		/// <summary>
		/// Built from the transform's position and lossy scale rather than from a mesh, as Unity
		/// does.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set { if(mats.Length == 0) mats = new Material[1]; mats[0] = value; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])mats.Clone(); }
			set { mats = (Material[])value.Clone(); }
		}

		public Material material
		{
			get { return mats.Length > 0 ? Instance(0) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get { for(int i = 0; i < mats.Length; i++) Instance(i); return (Material[])mats.Clone(); }
		}

		Material Instance(int i)
		{
			if(mats[i] != null && mats[i].owner != this)
				mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)", owner = this };
			return mats[i];
		}
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		public static Camera main
		{
			get
			{
				foreach(Camera c in (Camera[])FindObjectsOfType(typeof(Camera)))
					if(c.enabled && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		/// <summary>
		/// Always maps as an orthographic camera using orthographicSize; Unity also handles
		/// perspective cameras.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float half = orthographicSize, w = Screen.width, h = Screen.height;
			Vector3 local = new Vector3((position.x / w * 2f - 1f) * half * w / h, (position.y / h * 2f - 1f) * half, position.z);
			return transform.position + transform.rotation * local;
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 960;
		public static int height { get; set; } = 640;
	}

	public sealed class LightmapData
	{
		public Texture2D lightmapFar;
	}

	public static class LightmapSettings
	{
		static LightmapData[] maps = new LightmapData[0];

		public static LightmapData[] lightmaps
		{
			get { return (LightmapData[])maps.Clone(); }
			set { maps = (LightmapData[])value.Clone(); }
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; }
	}

	public class ParticleSystem : Component
	{
		public Color startColor = Color.white;
	}

	public class Font : Object
	{
		public Material material;
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public float characterSize = 1f;
	}

	public class GUISkin : ScriptableObject { }

	public static class GUI
	{
		public static void SetNextControlName(string name) { }
	}

	public static class Gizmos
	{
		public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
	}
}
