// Stand-in for UnityEngine.Transform: the position, rotation and scale hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
/// <summary>Coordinate space for Rotate/Translate.</summary>
public enum Space { World = 0, Self = 1 }

/// <summary>Position, rotation and scale of a game object, relative to its parent.</summary>
public class Transform : Component, IEnumerable
{
	[System.NonSerialized] internal Vector3 mLocalPosition = Vector3.zero;
	[System.NonSerialized] internal Quaternion mLocalRotation = Quaternion.identity;
	[System.NonSerialized] internal Vector3 mLocalScale = Vector3.one;
	[System.NonSerialized] internal Transform mParent;
	[System.NonSerialized] internal List<Transform> mChildren = new List<Transform>();

	/// <summary>Set when the transform changes (callers reset it).</summary>
	[System.NonSerialized] public bool hasChanged = true;

	protected Transform () { }

	public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; hasChanged = true; } }
	public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; hasChanged = true; } }
	public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; hasChanged = true; } }

	/// <summary>World position.</summary>
	public Vector3 position
	{
		get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
		set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
	}

	/// <summary>World rotation.</summary>
	public Quaternion rotation
	{
		get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
		set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
	}

	public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
	public Vector3 localEulerAngles { get { return mLocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

	/// <summary>World scale (no skew).</summary>
	public Vector3 lossyScale { get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); } }

	public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
	public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
	public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

	/// <summary>Local-to-world matrix.</summary>
	public Matrix4x4 localToWorldMatrix
	{
		get
		{
			Matrix4x4 m = Matrix4x4.TRS(mLocalPosition, mLocalRotation, mLocalScale);
			return mParent == null ? m : mParent.localToWorldMatrix * m;
		}
	}

	/// <summary>World-to-local matrix.</summary>
	public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

	/// <summary>Parent transform; setting keeps the world pose.</summary>
	public Transform parent { get { return mParent; } set { SetParent(value, true); } }

	public void SetParent (Transform p) { SetParent(p, true); }

	/// <summary>Re-parent, keeping the world pose if asked; fires OnEnable/OnDisable if activeInHierarchy changes.</summary>
	public void SetParent (Transform p, bool worldPositionStays)
	{
		if (p == mParent) return;
		Vector3 pos = position, scale = lossyScale;
		Quaternion rot = rotation;
		bool wasActive = gameObject.activeInHierarchy;
		if (mParent != null) mParent.mChildren.Remove(this);
		mParent = p;
		if (p != null) p.mChildren.Add(this);

		if (worldPositionStays)
		{
			position = pos;
			rotation = rot;
			Vector3 ps = p == null ? Vector3.one : p.lossyScale;
			localScale = new Vector3(ps.x != 0f ? scale.x / ps.x : 0f, ps.y != 0f ? scale.y / ps.y : 0f, ps.z != 0f ? scale.z / ps.z : 0f);
		}
		hasChanged = true;
		if (wasActive != gameObject.activeInHierarchy) Engine.Refresh(gameObject);
	}

	/// <summary>Topmost ancestor.</summary>
	public Transform root { get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; } }

	public int childCount { get { return mChildren.Count; } }
	public Transform GetChild (int index) { return mChildren[index]; }

	/// <summary>Child by name, or by a path of names separated by '/'.</summary>
	public Transform Find (string name)
	{
		Transform t = this;
		foreach (string part in name.Split('/'))
		{
			Transform found = null;
			foreach (Transform c in t.mChildren) if (c.name == part) { found = c; break; }
			if (found == null) return null;
			t = found;
		}
		return t;
	}

	public Transform FindChild (string name) { return Find(name); }

	/// <summary>True if this is the parent or one of its descendants.</summary>
	public bool IsChildOf (Transform p)
	{
		for (Transform t = this; t != null; t = t.mParent) if (t == p) return true;
		return false;
	}

	public void DetachChildren () { foreach (Transform c in mChildren.ToArray()) c.parent = null; }

	/// <summary>
	/// For a transform with no parent this returns 0 every time, whereas Unity gives its place
	/// among the scene's root objects.
	/// </summary>
	public int GetSiblingIndex () { return mParent == null ? 0 : mParent.mChildren.IndexOf(this); }

	public void SetSiblingIndex (int index)
	{
		// A transform with no parent is left where it is here, whereas Unity moves it among the
		// scene's root objects.
		if (mParent == null) return;
		mParent.mChildren.Remove(this);
		mParent.mChildren.Insert(Mathf.Clamp(index, 0, mParent.mChildren.Count), this);
	}

	public void SetAsFirstSibling () { SetSiblingIndex(0); }
	public void SetAsLastSibling () { SetSiblingIndex(int.MaxValue); }

	/// <summary>Children (a copy, so the loop may change the hierarchy).</summary>
	public IEnumerator GetEnumerator () { return mChildren.ToArray().GetEnumerator(); }

	Vector3 ToParent (Vector3 p) { return mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, p); }

	static Vector3 Div (Vector3 v, Vector3 s) { return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f); }

	public Vector3 TransformPoint (Vector3 p)
	{
		p = ToParent(p);
		return mParent == null ? p : mParent.TransformPoint(p);
	}

	public Vector3 TransformPoint (float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

	public Vector3 InverseTransformPoint (Vector3 p)
	{
		if (mParent != null) p = mParent.InverseTransformPoint(p);
		return Div(Quaternion.Inverse(mLocalRotation) * (p - mLocalPosition), mLocalScale);
	}

	public Vector3 InverseTransformPoint (float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

	public Vector3 TransformDirection (Vector3 d) { return rotation * d; }
	public Vector3 TransformDirection (float x, float y, float z) { return rotation * new Vector3(x, y, z); }
	public Vector3 InverseTransformDirection (Vector3 d) { return Quaternion.Inverse(rotation) * d; }
	public Vector3 InverseTransformDirection (float x, float y, float z) { return Quaternion.Inverse(rotation) * new Vector3(x, y, z); }
	public Vector3 TransformVector (Vector3 v) { return rotation * Vector3.Scale(lossyScale, v); }
	public Vector3 InverseTransformVector (Vector3 v) { return Div(Quaternion.Inverse(rotation) * v, lossyScale); }

	public void Translate (Vector3 v, Space relativeTo = Space.Self) { position += relativeTo == Space.Self ? TransformDirection(v) : v; }
	public void Translate (float x, float y, float z, Space relativeTo = Space.Self) { Translate(new Vector3(x, y, z), relativeTo); }
	public void Translate (Vector3 v, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(v) : v; }

	public void Rotate (Vector3 eulerAngles, Space relativeTo = Space.Self)
	{
		Quaternion q = Quaternion.Euler(eulerAngles);
		if (relativeTo == Space.Self) localRotation = mLocalRotation * q;
		else rotation = q * rotation;
	}

	public void Rotate (float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }

	public void Rotate (Vector3 axis, float angle, Space relativeTo = Space.Self)
	{
		if (relativeTo == Space.Self) localRotation = mLocalRotation * Quaternion.AngleAxis(angle, axis);
		else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
	}

	public void RotateAround (Vector3 point, Vector3 axis, float angle)
	{
		Quaternion q = Quaternion.AngleAxis(angle, axis);
		position = point + q * (position - point);
		rotation = q * rotation;
	}

	public void LookAt (Vector3 worldPosition, Vector3 worldUp)
	{
		Vector3 dir = worldPosition - position;
		if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
	}

	public void LookAt (Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
	public void LookAt (Transform target) { LookAt(target.position, Vector3.up); }
	public void LookAt (Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
}
}
