using UnityEngine;
using System.Collections;

/// <summary>
/// Simple sea shipwreck script. The wreck can be salvaged for loot and periodically spawns floating loot.
/// </summary>

public class Shipwreck : MonoBehaviour
{
	static public TNet.List<Shipwreck> list = new TNet.List<Shipwreck>();

	// Cached world position
	public Vector3 position;
	public Vector2 pos2d;

	[System.NonSerialized] float mNextSalvage = 0.0f;

	/// <summary>
	/// Enable this shipwreck.
	/// </summary>

	void OnEnable ()
	{
		list.Add(this);
	}

	/// <summary>
	/// Disable the shipwreck.
	/// </summary>

	void OnDisable ()
	{
		list.Remove(this);
	}

	/// <summary>
	/// Cache the position and start the loot spawning coroutine.
	/// </summary>

	void Start ()
	{
		position = transform.position;
		pos2d.x = position.x;
		pos2d.y = position.z;
		StartCoroutine(CreateRandomItem());
	}

	/// <summary>
	/// Check to see if this wreck can be salvaged. There is a cooldown on salvaging.
	/// </summary>

	public bool canBeSalvaged { get { return mNextSalvage < Time.time; } }

	/// <summary>
	/// Salvage the sunken ship.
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
	/// Coroutine that plays the diving sounds and creates the salvaged loot after a short delay.
	/// </summary>

	IEnumerator DelayedSalvage ()
	{
		Vector3 pos = transform.position;
		pos.y = -0.1f;

		RandomGenerator rand = GameConfig.random;
		GameTools.PlaySound(GameAudio.instance.diveDown, 1f, rand.Range(0.8f, 1.2f), pos);

		yield return new WaitForSeconds(2f);
		GameTools.PlaySound(GameAudio.instance.diveUp, 1f, rand.Range(0.8f, 1.2f), pos);

		if (rand.value < 0.1f && MyPlayer.canDiveForItems)
		{
			MyPlayer.canDiveForItems = false;

			int level = GameZone.challengeLevel;
			float val = GameConfig.random.value;
			int quality = Mathf.Min(15, 1 + GameConfig.GetRandomQuality(2f, rand));

			PlayerItem item = null;

			if (val < 0.25f)
			{
				item = GameConfig.GenerateRandomHull(level, quality, rand);
			}
			else if (val < 0.5f)
			{
				item = GameConfig.GenerateRandomSails(level, quality, rand);
			}
			else if (val < 0.75f)
			{
				item = GameConfig.GenerateRandomCannons(level, quality, rand);
			}
			else
			{
				item = GameConfig.GenerateRandomAmmo(level, quality, rand);
			}

			FloatingLoot.Create(pos, item);
		}
		else
		{
			NamedInt[] reward = GameTools.GenerateRandomReward(GameZone.rewardMultiplier);
			if (reward != null) FloatingLoot.Create(pos, reward);
		}

		if (MyPlayer.activeFaction == 3)
			MyPlayer.AwardXP(5f * GameZone.rewardMultiplier * GameConfig.random.Range(0.85f, 1.15f));
	}

	/// <summary>
	/// Returns the closest wreck.
	/// </summary>
	static public Shipwreck GetClosest (float min = 1000f)
	{
		if (MyPlayer.myShip == null || !MyPlayer.myShip.isActive) return null;

		Vector3 p = MyPlayer.myShip.position;
		Vector2 pos = new Vector2(p.x, p.z);
		Shipwreck closest = null;
		min *= min;

		for (int i = 0; i < list.size; ++i)
		{
			Shipwreck w = list[i];
			float dist = Vector2.SqrMagnitude(w.pos2d - pos);

			if (dist < min)
			{
				min = dist;
				closest = w;
			}
		}
		return closest;
	}

	/// <summary>
	/// Every X seconds try to create a random item, if there aren't too many already.
	/// </summary>

	IEnumerator CreateRandomItem ()
	{
		yield return new WaitForSeconds(GameConfig.random.Range(30f, 240f));

		for (;;)
		{
			if (FloatingLoot.count < 30 && MyPlayer.myShip)
			{
				CreateLoot();
				yield return new WaitForSeconds(GameConfig.random.Range(120f, 240f));
			}
			else yield return new WaitForSeconds(10f);
		}
	}

	/// <summary>
	/// Create a loot drop item above the wreck.
	/// </summary>

	void CreateLoot ()
	{
		Vector3 pos = transform.position;
		pos.y = -0.1f;

		RandomGenerator rand = GameConfig.random;
		float val = rand.value;

		if (val < 0.04f)
		{
			float luck = 1f + 0.01f * MyPlayer.myShip.GetTalentStrength("Luck");
			int quality = GameConfig.GetRandomQuality(luck, rand);
			PlayerItem item = GameConfig.GenerateRandomItem(GameZone.lootLevel, true, quality, rand);

			FloatingLoot.Create(pos, item);
		}
		else if (val < 0.08f)
		{
			FloatingLoot.Create(pos, GameConfig.GenerateRandomQuest(rand));
		}
		else
		{
			NamedInt[] loot = GameTools.GenerateRandomReward(GameConfig.GetRewardMultiplier(GameZone.lootLevel));
			if (loot != null) FloatingLoot.Create(pos, loot);
		}
	}
}
