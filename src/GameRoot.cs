/*
 * Provides a single scene object under which code-spawned objects are parented. The instance
 * property creates the root on demand, and a root that awakens later takes over the older one's
 * children and destroys it, so the static reference always ends on the newest root. The AddChild
 * helpers instantiate a prefab, or make an empty object, parent it under that root and activate
 * it.
 */
using UnityEngine;

/// <summary>
/// Add an instance of this script to the game's root object. Makes it easy to add child objects to it through code.
/// </summary>

[AddComponentMenu("Common/Game Root")]
public class GameRoot : MonoBehaviour
{
	static GameRoot mInst;

	Transform mTrans;

	static public GameRoot instance
	{
		get
		{
			// The first access with no root present creates one, so the AddChild helpers never see
			// a null root.
			if (mInst == null)
			{
				GameObject go = new GameObject("Game Root");
				mInst = go.AddComponent<GameRoot>();
			}
			return mInst;
		}
	}

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}

	void Awake ()
	{
		// Runs when a scene brings its own root while another already exists, for example one
		// created on demand.
		if (mInst != null && mInst != this)
		{
			// Move the children of the existing game root over to this one
			Transform oldRoot = mInst.transform;
			Transform thisRoot = cachedTransform;

			// Reparenting removes the child from the old root, so the next child always moves to
			// index 0 and the loop ends when none are left.
			while (oldRoot.childCount > 0)
			{
				Transform t = oldRoot.GetChild(0);
				t.parent = thisRoot;
			}

			// The old root is no longer needed
			Destroy(mInst.gameObject);
		}
		// Also claims the instance when this is the first root.
		mInst = this;
	}

	/// <summary>
	/// Passes a null prefab, so the lower overload creates an empty object that is then renamed.
	/// </summary>
	static public GameObject AddChild (string childName)
	{
		GameObject go = AddChild(instance.cachedTransform, null);
		go.name = childName;
		return go;
	}

	static public GameObject AddChild (GameObject prefab)
	{
		return AddChild(instance.cachedTransform, prefab);
	}

	static public GameObject AddChild (GameObject prefab, Vector3 pos, Quaternion rot)
	{
		return AddChild(instance.cachedTransform, prefab, pos, rot);
	}

	/// <summary>
	/// Instantiate a new game object from the specified prefab and add it to the scene as a child of the specified game object.
	/// </summary>

	static protected GameObject AddChild (Transform parent, GameObject prefab)
	{
		GameObject go = null;

		if (prefab != null)
		{
			// If the clone is not a GameObject, the cast yields null and the empty-object fallback
			// below is used.
			go = Instantiate(prefab) as GameObject;
		}

		// Create an empty game object if necessary
		if (go == null) go = new GameObject("New Object");

		// Add it to the parent
		Transform t = go.transform;
		if (parent != null) t.parent = parent;

		// And finally activate the object
		go.SetActive(true);
		// Activation happens after parenting, so a prefab saved inactive still comes out active.
		return go;
	}

	/// <summary>
	/// Instantiate a new game object from the specified prefab and add it to the scene as a child of the specified game object.
	/// </summary>

	static protected GameObject AddChild (Transform parent, GameObject prefab, Vector3 pos, Quaternion rot)
	{
		GameObject go = null;

		if (prefab != null)
		{
			go = Instantiate(prefab, pos, rot) as GameObject;
		}

		// Create an empty game object if necessary
		if (go == null) go = new GameObject("New Object");

		// Add it to the parent
		Transform t = go.transform;
		if (parent != null) t.parent = parent;

		// And finally activate the object
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// Create a marker at the specified position.
	/// </summary>

	static public void CreateMarker (Vector3 pos)
	{
		// The marker is not parented under the root, and nothing is created if the resource is
		// missing.
		GameObject prefab = Resources.Load<GameObject>("Prefabs/Marker");

		if (prefab != null)
		{
			Instantiate(prefab, pos, Quaternion.identity);
		}
	}
}
