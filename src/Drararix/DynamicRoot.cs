using UnityEngine;
using System.Collections.Generic;
using TNet;

namespace Drararix
{
/// <summary>
/// DynamicRoot lets you dynamically create and destroy objects at runtime, recycling them as necessary.
/// </summary>

public class DynamicRoot : MonoBehaviour
{
	public class Entry
	{
		public Object prefab;
		public BetterList<GameObject> list;
	}

	class DelayedDestroy
	{
		public GameObject go;
		public float time;
	}

	static DynamicRoot mInst;
	Transform mTrans;
	Dictionary<Object, int> mPrefabToIndex = new Dictionary<Object, int>();
	Dictionary<string, int> mNameToIndex = new Dictionary<string, int>();
	BetterList<Entry> mList = new BetterList<Entry>();
	static TNet.List<DelayedDestroy> mDelayed = new TNet.List<DelayedDestroy>();
	static TNet.List<DelayedDestroy> mUnused = new TNet.List<DelayedDestroy>();

	/// <summary>
	/// Dynamic root instance. Will be created the very first time something calls for it.
	/// </summary>

	static public DynamicRoot instance
	{
		get
		{
			if (mInst == null)
			{
				GameObject go = new GameObject("Dynamic Root");
				mInst = go.AddComponent<DynamicRoot>();
			}
			return mInst;
		}
	}

	/// <summary>
	/// Manage the instance.
	/// </summary>

	void Awake ()
	{
		mTrans = transform;

		if (mInst != null && mInst != this)
		{
			Transform inst = mInst.transform;
			Transform mine = mTrans;

			// Move the instance's children to this instance
			while (inst.childCount > 0)
			{
				Transform t = inst.GetChild(0);
				t.parent = mine;
			}
			Object.Destroy(mInst.gameObject);
		}
		mInst = this;
		InvokeRepeating("PeriodicCleanup", 0.2f, 0.2f);
	}

	/// <summary>
	/// Clean up.
	/// </summary>

	void OnDestroy ()
	{
		if (mInst == this)
		{
			mInst = null;
			mNameToIndex.Clear();
			mPrefabToIndex.Clear();
			mList.Release();
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Get the entry index, if present.
	/// </summary>

	int GetIndex (GameObject prefab)
	{
		int index;
		return mPrefabToIndex.TryGetValue(prefab, out index) ? index : -1;
	}

	/// <summary>
	/// Get the entry index, if present.
	/// </summary>

	int GetIndex (string prefabName)
	{
		int index;
		return mNameToIndex.TryGetValue(prefabName, out index) ? index : -1;
	}

	/// <summary>
	/// Get entry by prefab.
	/// </summary>

	Entry GetEntry (Object obj)
	{
		if (obj == null) return null;
		int index;

		if (mPrefabToIndex.TryGetValue(obj, out index)) return mList[index];

		// Search prefabs first
		for (int i = 0; i < mList.size; i++)
		{
			if (mList[i].prefab == obj)
			{
				mPrefabToIndex[obj] = i;
				return mList[i];
			}
		}

		// New prefab -- create a new entry
		Entry ent = new Entry();
		ent.prefab = obj;
		ent.list = new BetterList<GameObject>();
		mNameToIndex[obj.name] = mList.size;
		mPrefabToIndex[obj] = mList.size;
		mList.Add(ent);
		return ent;
	}

	/// <summary>
	/// Get entry by name.
	/// </summary>

	Entry GetEntry (string path)
	{
		int index;

		if (mNameToIndex.TryGetValue(path, out index)) return mList[index];
		if (mNameToIndex.TryGetValue("Prefabs/" + path, out index)) return mList[index];

		// Search existing entries
		for (int i = 0; i < mList.size; ++i)
		{
			Entry ent = mList[i];

			if (ent.prefab != null && ent.prefab.name == path)
			{
				mNameToIndex[path] = i;
				return mList[i];
			}
		}

		// New prefab -- create a new entry
		GameObject go = UnityTools.Load<GameObject>(path);
		if (go == null) Debug.LogError("Unable to load '" + path + "' from the Resources folder", this);
		Entry e = new Entry();
		e.prefab = go;
		e.list = new BetterList<GameObject>();
		mNameToIndex[path] = mList.size;
		if (go != null) mPrefabToIndex[go] = mList.size;
		mList.Add(e);
		return e;
	}

	/// <summary>
	/// Create an empty game object.
	/// </summary>

	static public GameObject CreateEmpty (string childName)
	{
		return new GameObject(childName){ transform = { parent = instance.mTrans } };
	}

	/// <summary>
	/// Create an instance of the specified game object.
	/// </summary>

	static public GameObject Create (Object obj)
	{
		return Create(instance.mTrans, obj, Vector3.zero, Quaternion.identity, false);
	}

	/// <summary>
	/// Create an instance of the specified game object.
	/// </summary>

	static public GameObject Create (Object obj, Vector3 pos, Quaternion rot, bool resetTween = false)
	{
		return Create(instance.mTrans, obj, pos, rot, resetTween);
	}

	/// <summary>
	/// Create an instance of the specified game object.
	/// </summary>

	static GameObject Create (Transform parent, Object obj)
	{
		return Create(parent, obj, Vector3.zero, Quaternion.identity, false);
	}

	/// <summary>
	/// Create an instance of the specified game object.
	/// </summary>

	static GameObject Create (Transform parent, Object obj, Vector3 pos, Quaternion rot, bool resetTween = false)
	{
		GameObject go = null;

		if (obj != null)
		{
			Entry ent = instance.GetEntry(obj);

			if (ent != null && ent.list.size > 0)
			{
				go = ent.list.Pop();
			}

			if (!go)
			{
				if (obj is GameObject)
				{
					go = Object.Instantiate(obj, pos, rot) as GameObject;
					go.name = obj.name;
				}
				else
				{
					go = new GameObject(obj.name);
				}
			}

			Transform t = go.transform;

			t.position = pos;
			t.rotation = rot;
			t.parent = parent;
			go.SetActive(true);

			if (resetTween)
			{
				UITweener tw = go.GetComponent<UITweener>();
				if (tw != null) { tw.ResetToBeginning(); tw.PlayForward(); }
			}
		}
		return go;
	}

	/// <summary>
	/// Create an instance of the game object at the specified path.
	/// </summary>

	static public GameObject Create (string path)
	{
		return Create(instance.mTrans, path, Vector3.zero, Quaternion.identity);
	}

	/// <summary>
	/// Create an instance of the game object at the specified path.
	/// </summary>

	static public GameObject Create (string path, Vector3 pos, Quaternion rot)
	{
		return Create(instance.mTrans, path, pos, rot);
	}

	/// <summary>
	/// Create an instance of the game object at the specified path.
	/// </summary>

	static GameObject Create (Transform parent, string path)
	{
		return Create(parent, path, Vector3.zero, Quaternion.identity);
	}

	/// <summary>
	/// Create an instance of the game object at the specified path.
	/// </summary>

	static GameObject Create (Transform parent, string path, Vector3 pos, Quaternion rot)
	{
		GameObject go = null;

		if (!string.IsNullOrEmpty(path))
		{
			Entry ent = instance.GetEntry(path);

			if (ent != null && ent.prefab != null)
			{
				if (ent.list.size > 0)
				{
					go = ent.list.Pop();
				}

				if (!go)
				{
					go = Object.Instantiate(ent.prefab, pos, rot) as GameObject;
					go.name = path;
				}
			}
			else
			{
				go = new GameObject(path);
			}
		}
		else
		{
			go = new GameObject(path);
		}

		Transform t = go.transform;

		t.position = pos;
		t.rotation = rot;
		t.parent = parent;
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// Destroy the specified game object, instantly or after a delay.
	/// </summary>

	static public void Destroy (GameObject go)
	{
		if (go)
		{
			go.SetActive(false);
			go.transform.parent = instance.mTrans;
			Entry ent = mInst.GetEntry(go.name);

			if (ent.list.Contains(go))
			{
				Debug.LogError("Item already present", go);
				return;
			}
			ent.list.Add(go);
		}
	}

	/// <summary>
	/// Destroy the specified game object, instantly or after a delay.
	/// </summary>

	static public void Destroy (GameObject go, float delay)
	{
		if (go != null)
		{
			DelayedDestroy del = mUnused.Pop() ?? new DelayedDestroy();
			
			del.go = go;
			del.time = Time.time + delay;
			mDelayed.Add(del);
		}
	}

	void PeriodicCleanup ()
	{
		float time = Time.time;

		for (int i = 0; i < mDelayed.size; )
		{
			DelayedDestroy del = mDelayed[i];

			if (del.time < time)
			{
				Destroy(del.go);
				del.go = null;
				mUnused.Add(del);
				mDelayed.RemoveAt(i);
			}
			else ++i;
		}
	}
}
}
