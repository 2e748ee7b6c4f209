// Stand-in for UnityEngine.LayerMask: layer names with fixed ids and bit masks.
namespace UnityEngine
{
	/// <summary>Bit mask of layers; converts to and from int.</summary>
	public struct LayerMask
	{
		int mMask;

		/// <summary>Layer names by id (the project's layer table).</summary>
		static readonly string[] mNames =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Terrain", "Hull", "Projectile", "Loot", "Sail Cloth", "Bird", "", "",
			"", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
		};

		/// <summary>Mask bits.</summary>
		public int value { get { return mMask; } set { mMask = value; } }

		static public implicit operator int (LayerMask m) { return m.mMask; }
		static public implicit operator LayerMask (int v) { LayerMask m = new LayerMask(); m.mMask = v; return m; }

		/// <summary>Layer id of a name, or -1.</summary>
		static public int NameToLayer (string name)
		{
			if (string.IsNullOrEmpty(name)) return -1;
			for (int i = 0; i < mNames.Length; ++i) if (mNames[i] == name) return i;
			return -1;
		}

		/// <summary>Name of a layer id, or an empty string.</summary>
		static public string LayerToName (int layer) { return layer >= 0 && layer < 32 ? mNames[layer] : ""; }

		/// <summary>Mask with the bits of the named layers.</summary>
		static public int GetMask (params string[] names)
		{
			int m = 0;
			foreach (string n in names)
			{
				int l = NameToLayer(n);
				if (l != -1) m |= 1 << l;
			}
			return m;
		}
	}
}
