// Stand-in for Unity's rendering components and assets: Renderer, SpriteRenderer, SpriteMask, MeshRenderer,
// MeshFilter, Mesh, Material and Shader. They keep their values (materials by property name) and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		[NonSerialized] bool _instanced;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; _instanced = false; } }

		/// <summary>As in Unity: the first read makes this renderer its own copy of the shared material.</summary>
		public Material material
		{
			get
			{
				if (!_instanced && m_Material != null)
				{
					m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
					_instanced = true;
				}
				return m_Material;
			}
			set { m_Material = value; _instanced = true; }
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public sealed class SpriteMask : Renderer { }

	public sealed class MeshRenderer : Renderer { }

	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;
		[NonSerialized] bool _instanced;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; _instanced = false; } }

		/// <summary>As in Unity: the first read makes this filter its own copy of the shared mesh.</summary>
		public Mesh mesh
		{
			get
			{
				if (!_instanced)
				{
					m_Mesh = m_Mesh != null ? Object.Instantiate(m_Mesh) : new Mesh();
					_instanced = true;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; _instanced = true; }
		}
	}

	/// <summary>Vertex data; each property hands out a copy, as Unity's does.</summary>
	public sealed class Mesh : Object
	{
		[SerializeField] Vector3[] m_Vertices = new Vector3[0];
		[SerializeField] Vector2[] m_UV = new Vector2[0];
		[SerializeField] Color[] m_Colors = new Color[0];
		[SerializeField] int[] m_Triangles = new int[0];

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])(value ?? new Color[0]).Clone(); } }
		public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])(value ?? new int[0]).Clone(); } }
	}

	public sealed class Shader : Object
	{
		/// <summary>A shader by name (there are no compiled shaders here, so any name is found).</summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	/// <summary>A shader and the values of its properties, kept by property name.</summary>
	public class Material : Object
	{
		[SerializeField] Shader m_Shader;
		[NonSerialized] Dictionary<string, object> _values = new Dictionary<string, object>();

		public Material() { }
		public Material(Shader shader) { m_Shader = shader; }

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			_values = new Dictionary<string, object>(source.Values);
			name = source.name;
		}

		Dictionary<string, object> Values { get { return _values ?? (_values = new Dictionary<string, object>()); } }

		T Get<T>(string property, T fallback) { return Values.TryGetValue(property, out object v) && v is T t ? t : fallback; }

		public Color color { get { return GetColor("_Color"); } set { Values["_Color"] = value; } }
		public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { Values["_MainTex"] = value; } }
		public Vector2 mainTextureOffset { get { return Get("_MainTex_ST_offset", Vector2.zero); } set { Values["_MainTex_ST_offset"] = value; } }
		public Vector2 mainTextureScale { get { return Get("_MainTex_ST_scale", Vector2.one); } set { Values["_MainTex_ST_scale"] = value; } }

		public Color GetColor(string property) { return Get(property, Color.white); }
		public void SetFloat(string property, float value) { Values[property] = value; }
	}
}
