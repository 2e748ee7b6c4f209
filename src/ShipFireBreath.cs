/*
 * Runs a fire breath that, while active, damages nearby units every half second using a sphere
 * overlap at fireCenter. Activate runs the effect locally and sends it to the other players by
 * RFC. Each call resets strength and expiry, but the particles, burning sound and repeating damage
 * tick start only when no fire is running. The tick itself ends the fire, so a breath lasts until
 * the first tick after its expiry.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Timed area of fire damage around a point on the ship, synchronized with other players.
/// </summary>

public class ShipFireBreath : TNBehaviour
{
	public PlayerItem.DamageType damageType = PlayerItem.DamageType.Heat;
	public ParticleSystem particle;
	public Transform fireCenter;
	public float fireRadius = 1f;
	public LayerMask mask = 1;
	public AudioClip activateSound;
	public AudioSource burningSound;

	[System.NonSerialized] float mStrength = 0;
	[System.NonSerialized] float mExpiration = 0f;
	[System.NonSerialized] GameUnit mUnit;
	[System.NonSerialized] ParticleSystem[] mParticles;

	/// <summary>
	/// Property that returns whether the fire is currently active.
	/// </summary>

	public bool isActive { get { return mExpiration > Time.time; } }

	void Start ()
	{
		mUnit = GetComponentInParent<GameUnit>();
		mParticles = particle.GetComponentsInChildren<ParticleSystem>();

		// Particles stay silent until a breath is activated.
		foreach (var ps in mParticles)
			ps.enableEmission = false;
	}

	/// <summary>
	/// Start the fire breath.
	/// </summary>

	public void Activate (float strength, float duration)
	{
		OnFireBreath(strength, duration);
		tno.Send("OnFireBreath", Target.Others, strength, duration);
	}

	[RFC]
	void OnFireBreath (float strength, float duration)
	{
		float vol = NGUITools.soundVolume;

		if (activateSound != null && vol > 0.01f)
		{
			GameTools.PlaySound(activateSound, vol, Random.Range(0.9f, 1.1f), (fireCenter ?? transform).position, false, 128);
		}

		// Zero expiry means no tick is scheduled; a call made while the fire burns only updates
		// strength and extends the duration.
		if (mExpiration == 0f)
		{
			InvokeRepeating("ApplyFireDamage", 0.001f, 0.5f);
			
			foreach (var ps in mParticles)
			{
				ps.enableEmission = true;
				ps.Play();
			}

			if (burningSound != null)
			{
				if (vol > 0.01f)
				{
					burningSound.volume = vol;
					burningSound.enabled = true;
					burningSound.Play();
				}
				else burningSound.enabled = false;
			}
		}

		mStrength = strength;
		mExpiration = Time.time + duration;
	}

	void ApplyFireDamage ()
	{
		Collider[] cols = Physics.OverlapSphere(fireCenter.position, fireRadius, mask);
		List<GameUnit> units = new List<GameUnit>();

		foreach (var col in cols)
		{
			var unit = col.GetComponentInParent<GameUnit>();

			if (unit == null || unit == mUnit)
				continue;

			// A unit with several colliders in range is damaged only once per tick.
			if (units.Contains(unit))
				continue;

			units.Add(unit);

			unit.AddAoE(damageType).Refresh(mStrength, 2f, mUnit);
		}

		// Stop the fire once it expires
		if (mExpiration < Time.time)
		{
			// Setting expiry back to zero lets the next OnFireBreath start the tick again.
			mExpiration = 0f;
			CancelInvoke("ApplyFireDamage");
			if (burningSound != null) TweenVolume.Begin(burningSound.gameObject, 0.25f, 0f);

			foreach (var ps in mParticles)
				ps.enableEmission = false;
		}
	}
}
