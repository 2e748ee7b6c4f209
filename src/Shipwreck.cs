using UnityEngine;
using System.Collections;
using TNet;

/// <summary>
/// Add this script to shipwreck objects.
/// </summary>

public class Shipwreck : MonoBehaviour
{
	public static List<Shipwreck> list = new List<Shipwreck>();

	public Vector3 position;
	public Vector2 pos2d;

	float mNextSalvage = 0f;

	void OnEnable () { list.Add(this); }
	void OnDisable () { list.Remove(this); }

	void Start ()
	{
		position = transform.position;
		pos2d.x = position.x;
		pos2d.y = position.z;
		StartCoroutine(CreateRandomItem());
	}

	/// <summary>
	/// Whether the ship can be salvaged.
	/// </summary>

	public bool canBeSalvaged { get { return mNextSalvage < Time.time; } }

	/// <summary>
	/// Salvage stuff from the shipwreck.
	/// </summary>

	public void Salvage ()
	{
		if (canBeSalvaged)
		{
			mNextSalvage = Time.time + Random.Range(60f, 120f);
			StartCoroutine(DelayedSalvage());
		}
	}

	/// <summary>
	/// Delayed salvage operation -- make it so players can't just spam salvage.
	/// </summary>

	IEnumerator DelayedSalvage ()
	{
		Vector3 pos = transform.position;
		pos.y = -0.1f;

		var rand = GameConfig.random;
		GameTools.PlaySound(GameAudio.instance.diveDown, 1f, rand.Range(0.8f, 1.2f), pos, false, 128);
		yield return new WaitForSeconds(2f);
		GameTools.PlaySound(GameAudio.instance.diveUp, 1f, rand.Range(0.8f, 1.2f), pos, false, 128);

		if (rand.value < 0.1f && MyPlayer.canDiveForItems)
		{
			MyPlayer.canDiveForItems = false;
			int level = GameZone.challengeLevel;
			float roll = GameConfig.random.value;
			int quality = Mathf.Min((int)PlayerItem.Quality.Unique, 1 + GameConfig.GetRandomQuality(2f, rand));
			PlayerItem item = null;

			if (roll < 0.25f)
			{
				item = GameConfig.GenerateRandomHull(level, quality, rand, GameConfig.Bias.None, PlayerItem.DamageType.Direct);
			}
			else if (roll < 0.5f)
			{
				item = GameConfig.GenerateRandomSails(level, quality, rand, GameConfig.Bias.None, PlayerItem.DamageType.Direct);
			}
			else if (roll < 0.75f)
			{
				item = GameConfig.GenerateRandomCannons(level, quality, rand, GameConfig.Bias.None, PlayerItem.DamageType.Direct);
			}
			else
			{
				item = GameConfig.GenerateRandomAmmo(level, quality, rand, GameConfig.Bias.None, PlayerItem.DamageType.Direct);
			}

			FloatingLoot.Create(pos, item);
			MyPlayer.CompleteBonus(Quest.Bonus.Salvage, true);
		}
		else
		{
			NamedInt[] items = GameTools.GenerateRandomReward(GameZone.rewardMultiplier);
			if (items != null) FloatingLoot.Create(pos, items);
		}

		if (MyPlayer.affinity == "Exploration")
		{
			MyPlayer.AwardXP(5f * GameZone.rewardMultiplier * GameConfig.random.Range(0.85f, 1.15f));
		}
	}

	/// <summary>
	/// Get the closest shipwreck to the player's ship.
	/// </summary>

	static public Shipwreck GetClosest (float min = 1000f)
	{
		if (MyPlayer.ownedShip == null || !MyPlayer.ownedShip.isActive) return null;

		Vector3 pos = MyPlayer.ownedShip.position;
		Vector2 pos2D = new Vector2(pos.x, pos.z);
		Shipwreck closest = null;
		min *= min;

		for (int i = 0; i < list.size; ++i)
		{
			Shipwreck other = list[i];
			float dist = Vector2.SqrMagnitude(other.pos2d - pos2D);

			if (dist < min)
			{
				min = dist;
				closest = other;
			}
		}
		return closest;
	}

	/// <summary>
	/// Create floating loot randomly.
	/// </summary>

	IEnumerator CreateRandomItem ()
	{
		// First delay should be a lot longer to let the level load and other things settle in
		yield return new WaitForSeconds(GameConfig.random.Range(30f, 240f));

		for(;;) 
		{
			// Do not create more if there is too much loot
			if (FloatingLoot.count < 30 && MyPlayer.ownedShip)
			{
				CreateLoot();
				yield return new WaitForSeconds(GameConfig.random.Range(120f, 240f));
			}
			else
			{
				yield return new WaitForSeconds(10f);
			}
		}
	}

	/// <summary>
	/// Called randomly, creates some loot.
	/// </summary>

	void CreateLoot ()
	{
		Vector3 pos = transform.position;
		pos.y = -0.1f;

		var rand = GameConfig.random;
		float val = rand.value;

		if (val < 0.04f)
		{
			float bonusQuality = 1f + 0.01f * MyPlayer.ownedShip.GetTalentStrength("Luck");
			int quality = GameConfig.GetRandomQuality(bonusQuality, rand);
			var item = GameConfig.GenerateRandomItem(GameZone.lootLevel, true, quality, rand, PlayerItem.DamageType.Direct);
			FloatingLoot.Create(pos, item);
		}
		else if (val < 0.08f)
		{
			FloatingLoot.Create(pos, GameConfig.GenerateRandomQuest(rand));
		}
		else
		{
			NamedInt[] items = GameTools.GenerateRandomReward(GameConfig.GetRewardMultiplier(GameZone.lootLevel, true));
			if (items != null) FloatingLoot.Create(pos, items);
		}
	}
}
