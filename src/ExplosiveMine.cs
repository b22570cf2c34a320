using UnityEngine;
using System.Collections;
using TNet;
using Drararix;

/// <summary>
/// Script that goes into the mines dropped by Senpais.
/// To prevent floating-point inaccuracies drift the mines apart,
/// their positions are sent over the network every now and then.
/// </summary>

public class ExplosiveMine : TNBehaviour
{
	public GameObject explosionPrefab;

	[System.NonSerialized] public GameUnit source;
	[System.NonSerialized] public int factionID;

	[System.NonSerialized] public float damageToHull = 300f;
	[System.NonSerialized] public float damageToSails = 300f;

	const float explosionRadius = 5f;
	const float explosionForce = 30000f;

	Transform mTrans;
	Rigidbody mRb;
	bool mActive = true;

	void Start ()
	{
		mTrans = transform;
		mRb = rigidbody;
		StartCoroutine("PeriodicSync");
		StartCoroutine("ExpBarrelUpdate");
	}

	/// <summary>
	/// Periodically sync the mine's position.
	/// </summary>

	IEnumerator PeriodicSync ()
	{
		while (true)
		{
			yield return new WaitForSeconds(4f);
			if (!mActive) break;
			if (tno.isMine) tno.Send("ExpBarPos", Target.OthersSaved, mTrans.position);
		}
	}

	[RFC]
	protected void ExpBarPos (Vector3 v) { mTrans.position = v; }

	/// <summary>
	/// Fully disable the mine automatically in 15 seconds.
	/// </summary>

	IEnumerator ExpBarrelUpdate ()
	{
		while (true)
		{
			yield return new WaitForSeconds(15f);

			if (tno.isMine)
			{
				ExplodeNow();
			}
		}
	}

	/// <summary>
	/// Blow up when a hostile ship touches the mine.
	/// </summary>

	void OnTriggerEnter (Collider col)
	{
		if (mActive && tno.isMine)
		{
			GameShip ship = NGUITools.FindInParents<GameShip>(col.gameObject);

			if (ship != null && ship != source)
			{
				GameConfig.Reaction reaction = (source != null) ?
					GameConfig.GetReaction(source, ship) :
					GameConfig.GetReaction(factionID, ship.factionID);

				if (reaction == GameConfig.Reaction.Hostile) ExplodeNow();
			}
		}
	}

	/// <summary>
	/// Blow this mine up instantly.
	/// </summary>

	public void ExplodeNow ()
	{
		if (mActive)
		{
			mActive = false;
			tno.Send("ExplodeB", Target.All);
			DestroySelf();
		}
	}

	/// <summary>
	/// Local blow up.
	/// </summary>

	[RFC]
	protected void ExplodeB ()
	{
		mActive = false;
		renderer.enabled = false;

		Vector3 pos = mTrans.position;
		if (pos.y < 0f) pos.y = 0f;
		GameObject splash = DynamicRoot.Create(explosionPrefab, pos, Quaternion.identity, false);
		DynamicRoot.Destroy(splash, 4f);

		pos.y -= 1f;
		Collider[] cols = Physics.OverlapSphere(pos, explosionRadius);
		List<Rigidbody> rbs = new List<Rigidbody>();

		foreach (Collider col in cols)
		{
			Rigidbody rb = NGUITools.FindInParents<Rigidbody>(col.gameObject);

			if (rb != null && !rbs.Contains(rb))
			{
				rbs.Add(rb);
				if (mRb == rb) continue; // Shouldn't be colliding with itself

				GameShip ship = rb.GetComponent<GameShip>();

				if (ship != null && ship.isActive)
				{
					ship.AddExplosionForce(explosionForce, pos, explosionRadius);

					if (ship.tno.isMine)
					{
						float distance = Vector3.Distance(ship.position, pos);
						float factor = 1f - Mathf.Clamp01((distance - 1f) / 4f);
						factor = Mathf.Lerp(factor, factor * factor, 0.5f);
						factor = GameConfig.AdjustDamage(factor, source, ship);
						ship.AdjustHP(factor * (damageToHull / ship.maxHealth), factor * (damageToSails / ship.maxSailHealth), null, 1f);
					}
				}
			}
		}
	}
}
