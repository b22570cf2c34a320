using UnityEngine;
using System.Collections;
using TNet;
using Drararix;

/// <summary>
/// Floating item in the water that can be picked up by the player.
/// </summary>

public class FloatingLoot : MonoBehaviour
{
	public enum Type
	{
		Item,
		Resources,
		Both,
	}

	/// <summary>
	/// Holds every enabled loot object; OnEnable adds to it and OnDisable removes from it.
	/// </summary>
	public static List<FloatingLoot> list = new List<FloatingLoot>();

	[System.NonSerialized] PlayerItem mItem;
	[System.NonSerialized] NamedInt[] mResources;
	[System.NonSerialized] UIClickableTarget mTarget;
	[System.NonSerialized] Rigidbody mRb;
	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] bool mPickedUp = false;
	[System.NonSerialized] float mTweenFactor = 0f;
	[System.NonSerialized] Collider[] mCols;
	public float lifetime = -1f;

	/// <summary>
	/// Known floating loot count.
	/// </summary>

	static public int count { get { return list.size; } }

	public Vector2 position
	{
		get
		{
			Vector3 pos = mTrans.position;
			return new Vector2(pos.x, pos.z);
		}
	}

	/// <summary>
	/// Initialize stuff.
	/// </summary>

	void Awake ()
	{
		mRb = rigidbody;
		mTrans = transform;
		mCols = GetComponentsInChildren<Collider>();
	}

	/// <summary>
	/// Add this loot to the list.
	/// </summary>

	void OnEnable ()
	{
		list.Add(this);
		// State is reset on every enable, so a re-enabled object starts unpicked, at full scale
		// and with physics on.
		mPickedUp = false;
		mTweenFactor = 0f;
		mTrans.localScale = Vector3.one;
		SetPhysics(true);
		// The random first delay spreads the two-second checks of many loot objects across frames.
		InvokeRepeating("PeriodicLB", Random.Range(0f, 2f), 2f);
	}

	/// <summary>
	/// Remove this target from the list.
	/// </summary>

	void OnDisable ()
	{
		list.Remove(this);
		CancelInvoke("PeriodicLB");
	}

	/// <summary>
	/// Periodically check to see if we've drifted away.
	/// </summary>

	void PeriodicLB ()
	{
		if (mPickedUp) return;
		Vector3 pos = mTrans.position;

		// Loot that drifts outside the ±130 square is removed.
		if (pos.x < -130f || pos.x > 130f || pos.z < -130f || pos.z > 130f)
		{
			// Marking it picked up makes DestroySelf skip the splash and stops any later check.
			mPickedUp = true;
			CancelInvoke("PeriodicLB");
			DestroySelf();
			return;
		}

		// Counts down by the repeat interval, so the 180 set by Create lasts about 90 checks. A
		// lifetime left at the default -1 expires on the first check.
		lifetime -= 2f;

		if (lifetime < 0f)
		{
			mPickedUp = true;
			CancelInvoke("PeriodicLB");
			DestroySelf();
			return;
		}
	}

	/// <summary>
	/// Clean ourself up.
	/// </summary>

	public void DestroySelf()
	{
		if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
		// Picked-up loot already splashed when the pickup started, so it does not splash again
		// here.
		if (!mPickedUp) CreateSplash();
		DynamicRoot.Destroy(gameObject);
	}

	/// <summary>
	/// Create a splash effect.
	/// </summary>

	void CreateSplash ()
	{
		Vector3 pos = transform.position;
		pos.y = 0f;
		GameObject splash = DynamicRoot.Create("Prefabs/Splash - Medium", pos, Quaternion.identity);
		DynamicRoot.Destroy(splash, 1.5f);
	}

	/// <summary>
	/// Set the physics ON/OFF.
	/// </summary>

	void SetPhysics (bool active)
	{
		foreach (Collider col in mCols)
		col.enabled = active;

		if (mRb != null)
		mRb.isKinematic = !active;
	}

	/// <summary>
	/// Show the target icon when the mouse is over the object.
	/// </summary>

	void OnHover (bool isOver)
	{
		if (isOver && !mPickedUp)
		{
			if (mTarget == null)
			{
				// With a Spyglass the real item icon is shown; otherwise a generic crate icon is
				// used.
				bool spy = (mItem != null && MyPlayer.myShip != null && MyPlayer.myShip.HasBuff<Spyglass>());
				mTarget = UIClickableTarget.Create(transform, spy ? mItem.icon : "Item - Crates");
				if (spy && mItem != null) mItem.icon = mTarget.icon.spriteName;
				mTarget.MakeNotInteractable();
			}
		}
		else if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
	}

	/// <summary>
	/// Start the loot collection tween process.
	/// </summary>

	void OnClick ()
	{
		if (MyPlayer.myShip == null || !MyPlayer.myShip.isActive)
        {
            NGUITools.PlaySound(GameAudio.instance.error);
        }
		else if (Vector3.SqrMagnitude(MyPlayer.myShip.position - transform.position) < 36f)
		{
			if (canPickup) PickupLoot();
			else if (MyPlayer.myShip.hudText != null) MyPlayer.myShip.hudText.AddLocalized("No cargo space", Color.yellow, 0f);
		}
		else if (MyPlayer.myShip.hudText != null)
		{
			MyPlayer.myShip.hudText.AddLocalized("Too far", Color.yellow, 2f);
		}
	}

	/// <summary>
	/// Start the cargo collection tween process.
	/// </summary>

	void OnTriggerEnter (Collider col)
	{
		GameShip ship = col.gameObject.GetComponentInParent<GameShip>();

		// Only the local player's ship collects loot by touch.
		if (ship != null && MyPlayer.myShip == ship && canPickup)
		{
			PickupLoot();
		}
	}

	/// <summary>
	/// Whether the player can pick up this object.
	/// </summary>

	public bool canPickup { get { return (mItem == null || MyPlayer.CanPickup(mItem)); } }

	/// <summary>
	/// Pick up this loot.
	/// </summary>

	public void PickupLoot ()
	{
		if (mPickedUp || MyPlayer.myShip == null) return;

		if (canPickup)
		{
			StartCoroutine("PickupRoutine");
		}
		else if (MyPlayer.myShip.hudText != null)
		{
			MyPlayer.myShip.hudText.AddLocalized("No cargo space", Color.yellow, 0f);
		}
	}

	/// <summary>
	/// Collection process has started.
	/// </summary>

	IEnumerator PickupRoutine ()
	{
		mTweenFactor = 0f;
		// Set before anything else, so further PickupLoot calls and drift checks do nothing while
		// the tween runs.
		mPickedUp = true;
		CreateSplash();
		lifetime = -1f;
		SetPhysics(false);

		GameUnit target = MyPlayer.myShip;

		if (target != null)
		{
			Transform targetTrans = target.transform;
			Vector3 fromPos = mTrans.position;
			Vector3 fromScale = Vector3.one;
			Vector3 tinyScale = new Vector3(0.01f, 0.01f, 0.01f);

			while (targetTrans != null)
			{
				yield return null;

				// The tween takes a quarter of a second. Scale uses the squared factor, so the
				// loot shrinks mostly near the end.
				mTweenFactor += Time.deltaTime * 4f;
				if (mTweenFactor > 1f) mTweenFactor = 1f;

				mTrans.position = Vector3.Lerp(fromPos, targetTrans.position + Vector3.up, mTweenFactor);
				mTrans.localScale = Vector3.Lerp(fromScale, tinyScale, mTweenFactor * mTweenFactor);

				if (mTweenFactor >= 1f) break;
			}

			if (mItem != null)
			{
				MyPlayer.AddItem(mItem, true, true, true);
				mItem = null;
			}
			else if (mResources != null)
			{
				// A Luck strength of 20 gives ×1.2, so 5 of a resource becomes 6 after rounding.
				float mod = 1f + 0.01f * target.GetTalentStrength("Luck");
				for (int i = 0; i < mResources.Length; ++i) mResources[i].value = Mathf.RoundToInt(mResources[i].value * mod);
				MyPlayer.AddResources(mResources);
				mResources = null;
			}
		}

		mTrans.localScale = Vector3.one;
		DestroySelf();
	}

	/// <summary>
	/// Helper function for creating new loot.
	/// </summary>

	static public void Create (Vector3 pos, PlayerItem item)
	{
		// A null item creates no loot at all.
		if (item != null)
		{
			GameObject[] prefabs = References.instance.floatingLootPrefabs;
			Vector3 rot = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
			GameObject loot = DynamicRoot.Create(prefabs[GameConfig.random.Range(prefabs.Length)], pos, Quaternion.Euler(rot), false);
			FloatingLoot floatingLoot = loot.AddMissingComponent<FloatingLoot>();
			floatingLoot.mItem = item;
			floatingLoot.mResources = null;
			floatingLoot.lifetime = 180f;
		}
	}

	/// <summary>
	/// Helper function for creating new loot.
	/// </summary>

	static public void Create (Vector3 pos, NamedInt[] resources)
	{
		GameObject[] prefabs = References.instance.floatingLootPrefabs;
		Vector3 rot = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
		GameObject loot = DynamicRoot.Create(prefabs[GameConfig.random.Range(prefabs.Length)], pos, Quaternion.Euler(rot), false);
		FloatingLoot floatingLoot = loot.AddMissingComponent<FloatingLoot>();
		floatingLoot.mItem = null;
		floatingLoot.mResources = resources;
		floatingLoot.lifetime = 180f;
	}
}
