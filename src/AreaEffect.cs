using UnityEngine;
using TNet;

/// <summary>
/// AreaEffect keeps track of units within its area (trigger), allowing the derived classes to apply effects until the effect is destroyed.
/// </summary>

public abstract class AreaEffect : Effect
{
	List<Entry> mProximity = new List<Entry>();
	float mNextTick = 0f;
	ParticleSystem[] mParticles;
	SphereCollider mSphere;
	float[] mAlphas;

	protected virtual float tickInterval { get { return 0.5f; } }

	class Entry
	{
		public GameUnit unit;
		public int counter;
	}

	void OnTriggerEnter (Collider col)
	{
		GameUnit unit = NGUITools.FindInParents<GameUnit>(col.gameObject);
		
		if (unit == null) return;

		// Increment the counter for an entry that already exists
		for (int i = 0; i < mProximity.size; ++i)
		{
			Entry ent = mProximity[i];

			if (ent.unit == unit)
			{
				++ent.counter;
				return;
			}
		}

		// Add a new entry
		Entry ent1 = new Entry();
		ent1.unit = unit;
		ent1.counter = 1;
		mProximity.Add(ent1);

		// Let derived classes know about it
		AddUnit(unit);

		// Count the number of non-friendly ships in AoE
		if (mProximity.size > 2 && source != null && source == MyPlayer.ownedShip)
		{
			int count = 0;

			for (int i = 0; i < mProximity.size; ++i)
			{
				if (mProximity[i].unit &&
					MyPlayer.GetReaction(mProximity[i].unit) == GameConfig.Reaction.Hostile)
					++count;
			}

			if (count > 2) Steam.UnlockAchievement("AoE", true);
		}
	}

	void OnTriggerExit (Collider col)
	{
		GameUnit unit = NGUITools.FindInParents<GameUnit>(col.gameObject);

		if (unit == null) return;

		for (int i = 0; i < mProximity.size; ++i)
		{
			Entry ent = mProximity[i];

			if (ent.unit == unit)
			{
				if (--ent.counter == 0)
				{
					mProximity.RemoveAt(i);
					RemoveUnit(unit);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Query the influence amount for the specified unit.
	/// </summary>

	protected float GetInfluenceAmount (GameUnit unit)
	{
		for (int i = 0; i < mProximity.size; ++i)
		{
			Entry ent = mProximity[i];
			if (ent.unit == unit) return mAlpha;
		}
		return 0f;
	}

	/// <summary>
	/// Query the influence mount for the specified point.
	/// </summary>

	protected float GetInfluenceAmount (Vector3 pos)
	{
		if (mSphere == null) return 0f;

		float radius = mSphere.radius;
		float dist = GameTools.GetFlatDistance(pos, mTrans.position);

		if (dist < radius)
		{
			float inv = dist / radius;
			inv *= inv * inv;
			return mAlpha * (1f - inv);
		}
		return 0f;
	}

	protected override void OnDisable ()
    {
		// Properly remove all units that are still inside when this object gets disabled
		for (int j = 0; j < mProximity.size; ++j)
		{
			Entry ent = mProximity[j];
			if (ent.unit) RemoveUnit(ent.unit);
		}
		mProximity.Clear();
		base.OnDisable();
	}

	protected override void OnStart ()
    {
		mSphere = GetComponentInChildren<SphereCollider>();
		mNextTick = 0f;
		mParticles = GetComponentsInChildren<ParticleSystem>(true);
		mAlphas = new float[mParticles.Length];

		// Manually enumerate the units already in proximity, if any
		Collider[] allColliders = Physics.OverlapSphere(mTrans.position, mSphere.radius, 1);
		foreach (Collider col in allColliders) OnTriggerEnter(col);

		// Remember the alpha values
		for (int i = 0, imax = mParticles.Length; i < imax; ++i) mAlphas[i] = mParticles[i].startColor.a;
	}

	protected override void OnUpdate (bool alphaChanged)
    {
		mNextTick -= Time.deltaTime;

		// Update alpha only if it actually changed
		if (alphaChanged)
		{
			for (int i = 0, imax = mParticles.Length; i < imax; ++i)
			{
				ParticleSystem ps = mParticles[i];
				if (ps)
				{
					Color color = ps.startColor;
					color.a = mAlphas[i] * mAlpha;
					ps.startColor = color;
				}
			}
		}

		// Tick all units
		if (mNextTick < 0f)
		{
			mNextTick += tickInterval;

			for (int i = 0; i < mProximity.size;)
			{
				GameUnit unit = mProximity[i].unit;

				if (unit == null)
				{
					mProximity.RemoveAt(i);
				}
				else
				{
					if (unit.isActive) TickEffect(unit);
					++i;
				}
			}
		}

		// Let derived classes do their thing as well
		base.OnUpdate(alphaChanged);
	}

	protected override void OnDisarm ()
    {
		if (mParticles != null)
		{
			for (int i = 0, imax = mParticles.Length; i < imax; ++i)
			{
				ParticleSystem ps = mParticles[i];
				if (ps) mParticles[i].enableEmission = false;
			}
		}
	}

	/// <summary>
	/// Unit has been added to the influence list.
	/// </summary>

	protected virtual void AddUnit (GameUnit target)
    {
	}

	/// <summary>
	/// Tick the effect on the specified unit.
	/// </summary>

	protected virtual void TickEffect (GameUnit target)
    {
	}

	/// <summary>
	/// Unit has been removed from the influence list.
	/// </summary>

	protected virtual void RemoveUnit (GameUnit target)
    {
	}
}
