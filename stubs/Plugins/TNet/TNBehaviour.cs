// Stand-in for TNet's TNBehaviour: a script that belongs to a networked object (TNObject).
using UnityEngine;
using TNet;

/// <summary>
/// Base class of scripts on networked objects; 'tno' is the object's TNObject.
/// </summary>

public abstract class TNBehaviour : MonoBehaviour
{
	[System.NonSerialized] TNObject mTNO;

	/// <summary>
	/// The TNObject of this object (or of its nearest parent that has one).
	/// </summary>

	public TNObject tno
	{
		get
		{
			if (mTNO == null) mTNO = GetComponentInParent<TNObject>();
			return mTNO;
		}
	}

	/// <summary>
	/// Make sure the object has a TNObject.
	/// </summary>

	protected virtual void OnEnable ()
	{
		if (tno == null) mTNO = gameObject.AddComponent<TNObject>();
	}

	/// <summary>
	/// Destroy the networked object.
	/// </summary>

	public virtual void DestroySelf ()
	{
		if (tno != null) tno.DestroySelf();
		else Destroy(gameObject);
	}
}
