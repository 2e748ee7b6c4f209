using UnityEngine;

/// <summary>
/// Attach to objects that should disable themselves when the graphics are toggled off.
/// </summary>

public class RequireGraphicsLevel : MonoBehaviour
{
	public GameObject target;
	public bool inverse = false;

	[Range(0f, 1f)]
	public float graphicsLevel = 0.5f;

	[System.NonSerialized] bool mActive = false;

	/// <summary>
	/// Determine the initial state and start listening to graphics changes.
	/// </summary>

	void Start ()
	{
		if (target != null)
		{
			mActive = target.activeSelf;
		}
		else
		{
			mActive = false;
			Transform t = transform;

			// No children to toggle -- wrap this object in a new parent that will toggle it instead
			if (t.childCount == 0 && t.parent != null)
			{
				GameObject go = new GameObject();
				go.name = go.GetInstanceID().ToString();
				Transform wrapper = go.transform;
				wrapper.parent = t.parent;
				wrapper.localPosition = t.localPosition;
				wrapper.localRotation = t.localRotation;
				wrapper.localScale = t.localScale;
				t.parent = wrapper;

				RequireGraphicsLevel rgl = go.AddComponent<RequireGraphicsLevel>();
				rgl.graphicsLevel = graphicsLevel;
				rgl.inverse = inverse;
				Destroy(this);
				return;
			}

			for (int i = 0, imax = t.childCount; i < imax; ++i)
			{
				Transform child = t.GetChild(i);
				if (child.gameObject.activeSelf)
				{
					mActive = true;
					break;
				}
			}
		}
		MergeMeshes mm = GetComponent<MergeMeshes>();
		if (mm != null && mm.enabled) mm.Merge(true);

		GraphicsQuality.onChange += UpdateActiveState;
		UpdateActiveState();
	}

	void OnDestroy ()
	{
		GraphicsQuality.onChange -= UpdateActiveState;
	}

	/// <summary>
	/// Update the active state based on the current graphics level.
	/// </summary>

	void UpdateActiveState ()
	{
		bool active = inverse ? GraphicsQuality.level <= graphicsLevel : GraphicsQuality.level >= graphicsLevel;

		if (mActive != active)
		{
			mActive = active;
			UpdateVisibility();
		}
	}

	/// <summary>
	/// Update the visibility state.
	/// </summary>

	void UpdateVisibility ()
	{
		if (target != null)
		{
			target.SetActive(mActive);
		}
		else
		{
			Transform t = transform;

			for (int i = 0, imax = t.childCount; i < imax; ++i)
			{
				Transform child = t.GetChild(i);
				child.gameObject.SetActive(mActive);
			}
		}
	}
}
