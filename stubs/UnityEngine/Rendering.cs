// Stand-in for UnityEngine's rendering data: Renderer and its kinds, Material, Shader, MeshFilter, Mesh. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Holds the materials of a drawn object; nothing is drawn.</summary>
	public class Renderer : Component
	{
		internal bool mEnabled = true;
		Material[] mMats = new Material[0];
		bool mInstanced = false;

		/// <summary>Whether the object would be drawn.</summary>
		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }

		/// <summary>Drawn: enabled on an active object (no culling).</summary>
		public bool isVisible { get { return mEnabled && gameObject != null && gameObject.activeInHierarchy; } }

		public bool castShadows = true;
		public bool receiveShadows = true;

		/// <summary>First shared material.</summary>
		public Material sharedMaterial
		{
			get { return mMats.Length > 0 ? mMats[0] : null; }
			set { if (mMats.Length == 0) mMats = new Material[1]; mMats[0] = value; mInstanced = false; }
		}

		/// <summary>Shared materials (a copy of the array).</summary>
		public Material[] sharedMaterials
		{
			get { return (Material[])mMats.Clone(); }
			set { mMats = value != null ? (Material[])value.Clone() : new Material[0]; mInstanced = false; }
		}

		/// <summary>This renderer's own copy of its first material (made on first use).</summary>
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; mInstanced = true; }
		}

		/// <summary>This renderer's own copies of its materials.</summary>
		public Material[] materials
		{
			get { Instance(); return (Material[])mMats.Clone(); }
			set { sharedMaterials = value; mInstanced = true; }
		}

		void Instance ()
		{
			if (mInstanced) return;
			mInstanced = true;
			for (int i = 0; i < mMats.Length; ++i)
				if (mMats[i] != null) mMats[i] = new Material(mMats[i]) { name = mMats[i].name + " (Instance)" };
		}

		/// <summary>World bounds: the mesh's bounds moved to the transform, else a unit box at the position.</summary>
		public Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				Matrix4x4 m = transform.localToWorldMatrix;
				if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, transform.lossyScale);
				Bounds lb = mf.sharedMesh.bounds;
				Vector3 c = lb.center, e = lb.extents;
				Bounds b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
				for (int i = 0; i < 8; ++i)
					b.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
				return b;
			}
		}
	}

	/// <summary>Draws a MeshFilter's mesh.</summary>
	public class MeshRenderer : Renderer { }

	/// <summary>Hands a mesh to the renderer.</summary>
	public class MeshFilter : Component
	{
		Mesh mMesh;
		bool mInstanced = false;

		/// <summary>The shared mesh.</summary>
		public Mesh sharedMesh { get { return mMesh; } set { mMesh = value; mInstanced = false; } }

		/// <summary>This filter's own copy of its mesh (made on first use).</summary>
		public Mesh mesh
		{
			get
			{
				if (!mInstanced && mMesh != null) mMesh = Object.Instantiate(mMesh);
				mInstanced = true;
				if (mMesh == null) mMesh = new Mesh();
				return mMesh;
			}
			set { mMesh = value; mInstanced = true; }
		}
	}

	/// <summary>Mesh data: vertices, triangles, uvs, colours; kept, not drawn.</summary>
	public class Mesh : Object
	{
		Vector3[] mVerts = new Vector3[0];

		public Mesh () { name = ""; }

		/// <summary>Vertex positions (setting recomputes the bounds).</summary>
		public Vector3[] vertices { get { return (Vector3[])mVerts.Clone(); } set { mVerts = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color[] colors = new Color[0];
		public Color32[] colors32 = new Color32[0];
		public int[] triangles = new int[0];
		public Bounds bounds;

		/// <summary>Number of vertices.</summary>
		public int vertexCount { get { return mVerts.Length; } }

		/// <summary>Drops all data.</summary>
		public void Clear ()
		{
			mVerts = new Vector3[0];
			normals = new Vector3[0];
			uv = new Vector2[0];
			uv2 = new Vector2[0];
			colors = new Color[0];
			colors32 = new Color32[0];
			triangles = new int[0];
			bounds = new Bounds();
		}

		/// <summary>Bounds of the vertices.</summary>
		public void RecalculateBounds ()
		{
			if (mVerts.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(mVerts[0], Vector3.zero);
			for (int i = 1; i < mVerts.Length; ++i) b.Encapsulate(mVerts[i]);
			bounds = b;
		}

		/// <summary>Face normals averaged per vertex.</summary>
		public void RecalculateNormals ()
		{
			Vector3[] n = new Vector3[mVerts.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 f = Vector3.Cross(mVerts[b] - mVerts[a], mVerts[c] - mVerts[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; ++i) n[i] = n[i].normalized;
			normals = n;
		}
	}

	/// <summary>Shader parameters and a shader; kept for reading back.</summary>
	public class Material : Object
	{
		Dictionary<string, object> mProps = new Dictionary<string, object>();

		/// <summary>The shader.</summary>
		public Shader shader;

		/// <summary>Render queue (-1 means the shader's).</summary>
		public int renderQueue = -1;

		public Material (Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

		/// <summary>Copy of another material.</summary>
		public Material (Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			mProps = new Dictionary<string, object>(source.mProps);
		}

		/// <summary>"_Color".</summary>
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		/// <summary>"_MainTex".</summary>
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		T Get<T> (string key, T def) { object v; return mProps.TryGetValue(key, out v) && v is T ? (T)v : def; }

		/// <summary>Whether the property was ever set (the shader's defaults are unknown).</summary>
		public bool HasProperty (string name) { return mProps.ContainsKey(name) || name == "_Color" || name == "_MainTex"; }

		public Color GetColor (string name) { return Get(name, Color.white); }
		public void SetColor (string name, Color c) { mProps[name] = c; }
		public float GetFloat (string name) { return Get(name, 0f); }
		public void SetFloat (string name, float f) { mProps[name] = f; }
		public int GetInt (string name) { return (int)GetFloat(name); }
		public void SetInt (string name, int v) { mProps[name] = (float)v; }
		public Vector4 GetVector (string name) { return Get(name, Vector4.zero); }
		public void SetVector (string name, Vector4 v) { mProps[name] = v; }
		public Texture GetTexture (string name) { return Get<Texture>(name, null); }
		public void SetTexture (string name, Texture t) { mProps[name] = t; }
		public Vector2 GetTextureOffset (string name) { return Get(name + "_ST_Offset", Vector2.zero); }
		public void SetTextureOffset (string name, Vector2 v) { mProps[name + "_ST_Offset"] = v; }
		public Vector2 GetTextureScale (string name) { return Get(name + "_ST_Scale", Vector2.one); }
		public void SetTextureScale (string name, Vector2 v) { mProps[name + "_ST_Scale"] = v; }

		/// <summary>Takes every property of another material.</summary>
		public void CopyPropertiesFromMaterial (Material m) { mProps = new Dictionary<string, object>(m.mProps); }
	}

	/// <summary>A named shader, plus global shader values.</summary>
	public sealed class Shader : Object
	{
		static Dictionary<string, Shader> mShaders = new Dictionary<string, Shader>();
		static Dictionary<string, object> mGlobals = new Dictionary<string, object>();

		public int maximumLOD = -1;
		static public int globalMaximumLOD = int.MaxValue;

		/// <summary>Always supported.</summary>
		public bool isSupported { get { return true; } }

		/// <summary>The shader of that name (one instance per name).</summary>
		static public Shader Find (string name)
		{
			if (name == null) return null;
			Shader s;
			if (!mShaders.TryGetValue(name, out s) || s == null) mShaders[name] = s = new Shader { name = name };
			return s;
		}

		/// <summary>Stable id of a property name.</summary>
		static public int PropertyToID (string name) { return name.GetHashCode(); }

		static public void SetGlobalFloat (string name, float v) { mGlobals[name] = v; }
		static public void SetGlobalColor (string name, Color c) { mGlobals[name] = c; }
		static public void SetGlobalVector (string name, Vector4 v) { mGlobals[name] = v; }
		static public void SetGlobalTexture (string name, Texture t) { mGlobals[name] = t; }
		static public float GetGlobalFloat (string name) { object v; return mGlobals.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
		static public Color GetGlobalColor (string name) { object v; return mGlobals.TryGetValue(name, out v) && v is Color ? (Color)v : Color.clear; }
	}
}
