// Stand-in for UnityEngine.Object: names, Unity null semantics, Destroy, Instantiate (tree clone) and object queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
/// <summary>Object flags (kept, not acted upon).</summary>
public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

/// <summary>Base of every engine object.</summary>
public class Object
{
	static int mNextID = 0;

	[System.NonSerialized] internal bool mDestroyed = false;
	[System.NonSerialized] internal int mID = ++mNextID;
	[System.NonSerialized] string mName;

	/// <summary>Object name (a component shares its game object's name).</summary>
	public string name { get { return GetName(); } set { SetName(value); } }

	/// <summary>Flags, kept only.</summary>
	public HideFlags hideFlags { get; set; }

	internal virtual string GetName () { return mName; }
	internal virtual void SetName (string value) { mName = value; }

	/// <summary>Unique id of this instance.</summary>
	public int GetInstanceID () { return mID; }

	public override string ToString () { return name + " (" + GetType().Name + ")"; }
	public override int GetHashCode () { return mID; }
	public override bool Equals (object o) { return ReferenceEquals(this, o) || (o == null && mDestroyed); }

	static bool IsNull (Object o) { return ReferenceEquals(o, null) || o.mDestroyed; }

	static public bool operator == (Object a, Object b)
	{
		bool an = IsNull(a), bn = IsNull(b);
		if (an || bn) return an && bn;
		return ReferenceEquals(a, b);
	}

	static public bool operator != (Object a, Object b) { return !(a == b); }

	static public implicit operator bool (Object o) { return !IsNull(o); }

	/// <summary>Destroy at the end of the frame (or after the delay).</summary>
	static public void Destroy (Object obj, float t = 0f)
	{
		if (IsNull(obj)) return;
		Engine.mDestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
	}

	/// <summary>Destroy right now.</summary>
	static public void DestroyImmediate (Object obj, bool allowDestroyingAssets = false)
	{
		// allowDestroyingAssets is ignored in this stub, so any object is destroyed; Unity refuses
		// to destroy an asset unless it is true.
		if (!IsNull(obj)) obj.DestroyNow();
	}

	/// <summary>Keep the object's root across level loads.</summary>
	static public void DontDestroyOnLoad (Object obj)
	{
		GameObject go = obj as GameObject;
		if (go == null && obj is Component) go = ((Component)obj).gameObject;
		// In this stub any object in a hierarchy marks its root as kept, unlike Unity, which
		// honours DontDestroyOnLoad only for root GameObjects or their components and warns
		// otherwise.
		if (go != null) go.transform.root.gameObject.mKeep = true;
	}

	internal virtual void DestroyNow () { mDestroyed = true; }

	/// <summary>Clone an object; a game object or component clones the whole game object tree.</summary>
	static public Object Instantiate (Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }

	/// <summary>Clone at the given world pose.</summary>
	static public Object Instantiate (Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

	/// <summary>Typed clone.</summary>
	static public T Instantiate<T> (T original) where T : Object { return (T)Clone(original, false, Vector3.zero, Quaternion.identity); }

	/// <summary>The first active loaded object of the type.</summary>
	static public Object FindObjectOfType (Type type)
	{
		foreach (Object o in Engine.FindAll(type)) return o;
		return null;
	}

	/// <summary>The first active loaded object of the type.</summary>
	static public T FindObjectOfType<T> () where T : Object { return (T)FindObjectOfType(typeof(T)); }

	/// <summary>Every active loaded object of the type.</summary>
	static public Object[] FindObjectsOfType (Type type) { return Engine.FindAll(type).ToArray(); }

	/// <summary>Every active loaded object of the type.</summary>
	static public T[] FindObjectsOfType<T> () where T : Object { return Engine.FindAll(typeof(T)).ConvertAll(o => (T)o).ToArray(); }

#region Cloning
	sealed class RefEq : IEqualityComparer<object>
	{
		public new bool Equals (object a, object b) { return ReferenceEquals(a, b); }
		public int GetHashCode (object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
	}

	static Object Clone (Object original, bool pose, Vector3 pos, Quaternion rot)
	{
		if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
		GameObject srcGo = original as GameObject;
		if (srcGo == null && original is Component) srcGo = ((Component)original).gameObject;

		if (srcGo == null)
		{
			// An object that is not a game object or component is cloned here by a shallow field
			// copy, so its reference fields are shared with the original, whereas Unity copies its
			// serialized data.
			Object o = (Object)original.MemberwiseClone();
			o.mID = ++mNextID;
			o.name = original.name + "(Clone)";
			return o;
		}

		var map = new Dictionary<object, object>(new RefEq());
		GameObject go = CloneTree(srcGo, null, map);
		go.name = srcGo.name + "(Clone)";
		if (srcGo.mPrefab) go.mActiveSelf = true;
		Transform t = go.transform;
		t.mLocalPosition = pose ? pos : srcGo.transform.position;
		t.mLocalRotation = pose ? rot : srcGo.transform.rotation;

		foreach (var pair in map)
		{
			Component sc = pair.Key as Component;
			if (sc == null || sc is Transform) continue;
			Component dc = (Component)pair.Value;
			if (sc is Behaviour) ((Behaviour)dc).mEnabled = ((Behaviour)sc).mEnabled;
			CopyFields(sc, dc, !(sc is MonoBehaviour), map, 0);
		}
		Engine.Refresh(go);
		return (original is Component) ? (Object)map[original] : go;
	}

	static GameObject CloneTree (GameObject src, Transform parent, Dictionary<object, object> map)
	{
		GameObject go = new GameObject(src.name);
		go.mActiveSelf = src.mActiveSelf;
		go.layer = src.layer;
		go.tag = src.tag;
		Transform t = go.transform, st = src.transform;
		t.mLocalPosition = st.mLocalPosition;
		t.mLocalRotation = st.mLocalRotation;
		t.mLocalScale = st.mLocalScale;
		if (parent != null) { t.mParent = parent; parent.mChildren.Add(t); }
		map[src] = go;
		map[st] = t;

		foreach (Component c in src.mComponents.ToArray())
			if (!(c is Transform)) map[c] = go.AddRaw(c.GetType());

		foreach (Transform child in st.mChildren.ToArray())
			CloneTree(child.gameObject, t, map);
		return go;
	}

	static bool IsEngineBase (Type k)
	{
		return k == null || k == typeof(object) || k == typeof(Object) || k == typeof(Component) || k == typeof(Behaviour) || k == typeof(MonoBehaviour);
	}

	/// <summary>Serialized fields: public ones not [NonSerialized], and [SerializeField] ones; never delegates.</summary>
	static bool Serialized (FieldInfo f, bool all)
	{
		if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
		if (all) return true;
		if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
		if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
		return SerializableType(f.FieldType);
	}

	static bool SerializableType (Type t)
	{
		if (t.IsArray) return SerializableType(t.GetElementType());
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
		if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
		return t.IsClass && t.IsSerializable && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t);
	}

	static void CopyFields (object src, object dst, bool all, Dictionary<object, object> map, int depth)
	{
		for (Type k = src.GetType(); !IsEngineBase(k); k = k.BaseType)
		{
			foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (Serialized(f, all)) f.SetValue(dst, CopyValue(f.GetValue(src), all, map, depth));
		}
	}

	static object CopyValue (object v, bool all, Dictionary<object, object> map, int depth)
	{
		if (v == null || v is string || v is Delegate) return v;
		object mapped;
		if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
		Type t = v.GetType();
		if (t.IsValueType) return v;

		if (v is Array)
		{
			Array a = (Array)v;
			Array b = Array.CreateInstance(t.GetElementType(), a.Length);
			for (int i = 0; i < a.Length; ++i) b.SetValue(CopyValue(a.GetValue(i), all, map, depth), i);
			return b;
		}

		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
		{
			IList list = (IList)Activator.CreateInstance(t);
			foreach (object o in (IList)v) list.Add(CopyValue(o, all, map, depth));
			return list;
		}

		if (!all && t.IsSerializable && depth < 8)
		{
			object c = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
			for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
				foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType))
						f.SetValue(c, Serialized(f, false) ? CopyValue(f.GetValue(v), false, map, depth + 1) : CopyValue(f.GetValue(v), true, map, 99));
			return c;
		}
		return v;
	}
#endregion
}
}
