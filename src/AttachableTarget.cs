/*
 * A networked marker that either follows a carrier unit or sits at a fixed spot. It syncs target,
 * color and position over TNet with saved messages, so players who join later get the latest
 * state, and it forwards trigger hits to the onTrigger callback.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Attachable targeter.
/// </summary>

public class AttachableTarget : TNBehaviour
{
	public delegate void OnTriggerFunc (Collider col, bool enter);

	public GameUnit target;
	public OnTriggerFunc onTrigger;
	[System.NonSerialized] public Vector3 position;

	Transform mTrans;
	Material mMat;
	Rigidbody mRb;

	public void SetTarget (GameUnit unit)
	{
		if (target != unit)
		{
			target = unit;
			if (target != null) position = target.position;
			// Sent only to others because the local copy is already set above; id 0 stands for no
			// carrier.
			tno.Send("OnSetTarget", Target.OthersSaved, unit != null ? unit.id : 0);
		}
	}

	public void SetColor (Color c) { tno.Send("OnSetColor", Target.AllSaved, c); }

	public void SetPos (Vector3 p)
	{
		// Placing the marker at a fixed spot always drops any carrier first.
		SetTarget(null);

		if (position != p)
		{
			OnSetPos(p);
			tno.Send("OnSetPos", Target.OthersSaved, p);
		}
	}

	[RFC] void OnSetTarget (int shipID)
	{
		target = (shipID == 0) ? null : GameUnit.Find(shipID);
		if (target != null) position = target.position;
	}

	[RFC] void OnSetColor (Color c) { if (mMat != null) mMat.color = c; }
	[RFC] void OnSetPos (Vector3 p) { position = p; if (mRb != null) mRb.MovePosition(p); else if (mTrans != null) mTrans.position = p; }

	void Awake ()
	{
		mTrans = transform;
		mRb = rigidbody;
		Renderer ren = GetComponentInChildren<Renderer>();
		if (ren != null) mMat = ren.material;
	}

	void Update ()
	{
		if (target != null)
		{
			position = target.position;
			// Follows the carrier's position but snaps the height to the sampled ground, never
			// below 0.
			position.y = GameTools.SampleHeight(position);
			if (position.y < 0f) position.y = 0f;
			mTrans.position = position;
		}
	}

	void OnTriggerEnter (Collider col) { if (onTrigger != null) onTrigger(col, true); }
	void OnTriggerExit (Collider col) { if (onTrigger != null) onTrigger(col, false); }
}
