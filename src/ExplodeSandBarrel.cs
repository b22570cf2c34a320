/*
 * Drives a networked barrel. On its first collision, or when it drops below ground level, only the
 * owning client resolves the hit and then broadcasts effects by RFC. A hit building is destroyed
 * with its own explosion when the zone is not in combat, or when the building is inactive with
 * faction 0. Otherwise sand explodes. A miss also spawns a sand-clearing object through creator
 * 17, which lowers the terrain.
 */
using UnityEngine;
using TNet;

/// <summary>
/// The sand barrel must explode when it collides with something.
/// </summary>

public class ExplodeSandBarrel : TNBehaviour
{
	public GameObject[] detach;
	Transform mTrans;
	bool mArmed = true;

	void Awake ()
	{
		mTrans = transform;
		AudioSource aud = GetComponent<AudioSource>();
		if (aud != null) aud.pitch = Random.Range(0.8f, 1.2f);
	}

	void Start ()
	{
		// Colliders within half a unit at spawn stop colliding with the barrel, so it does not
		// explode at once. Terrain is excluded so that hitting the ground still triggers.
		Collider[] cols = Physics.OverlapSphere(mTrans.position, 0.5f);
		Collider own = GetComponentInChildren<Collider>();

		foreach (Collider col in cols)
		{
			if (col != own && col.GetComponent<Terrain>() == null)
				Physics.IgnoreCollision(col, own, true);
		}
	}

	void OnCollisionEnter (Collision col)
	{
		// mArmed makes the hit resolve once, even if several contacts or the below-ground check
		// arrive.
		if (mArmed && tno.isMine)
		{
			mArmed = false;
			GameBuilding hit = col != null ? col.collider.GetComponentInParent<GameBuilding>() : null;

			if (hit != null)
			{
				bool explode = true;

				if (hit.isActive)
				{
					if (GameZone.isInCombat) explode = false;
				}
				else if (hit.factionID != 0 && GameZone.isInCombat) explode = false;

				if (explode)
				{
					if (hit.explosion != null)
					{
						GameObject go = Drararix.DynamicRoot.Create(hit.explosion, hit.position, Quaternion.identity, false);
						Drararix.DynamicRoot.Destroy(go, 5f);
						// The owner spawns the building explosion locally and sends it only to
						// Others, so no one sees it twice.
						tno.Send("CreateBuildingExplosion", Target.Others, hit.id);
					}
					else tno.Send("CreateSandExplosion", Target.All, mTrans.position);

					hit.DestroySelf();
					DestroySelf();
				}
				else
				{
					tno.Send("CreateSandExplosion", Target.All, mTrans.position);
					DestroySelf();
				}
			}
			else
			{
				tno.Send("CreateSandExplosion", Target.All, mTrans.position);
				// Goes to OnRemoveSand with this position and a radius of 5.
				TNManager.CreateEx(17, true, "Prefabs/Clear Sand", mTrans.position, 5f);
				DestroySelf();
			}
		}
	}

	void FixedUpdate ()
	{
		// A null collision skips the building lookup and takes the miss branch.
		if (mTrans.position.y < 0f) OnCollisionEnter(null);
	}

	/// <summary>
	/// Explosion effect should be created on every node in the game.
	/// </summary>

	[RFC]
	protected void CreateSandExplosion (Vector3 pos)
	{
		if (detach != null)
		{
			foreach (GameObject go in detach)
			{
				// Moved under the dynamic root so they are not tied to the barrel's own lifetime.
				go.transform.parent = Drararix.DynamicRoot.instance.transform;
				Destroy(go, 4f);
			}
		}

		GameObject ef = Drararix.DynamicRoot.Create("Prefabs/Explosion - Terrain", pos, Quaternion.identity);
		Destroy(ef, 4f);
	}

	/// <summary>
	/// Spawn a building's explosion effect.
	/// </summary>

	[RFC]
	protected void CreateBuildingExplosion (int unitID)
	{
		// The cast yields null for an unknown id or a non-building, and then nothing spawns.
		GameBuilding b = GameUnit.Find(unitID) as GameBuilding;

		if (b != null)
		{
			GameObject go = Drararix.DynamicRoot.Create(b.explosion, b.position, Quaternion.identity, false);
			Drararix.DynamicRoot.Destroy(go, 5f);
		}
	}

	/// <summary>
	/// Remove sand at the specified point.
	/// </summary>

	[RCC(17)]
	static GameObject OnRemoveSand (GameObject prefab, Vector3 pos, float radius)
	{
		// Remove sand
		ZoneCreator.ModifyTerrain(pos, radius, -3f, -2f, 2f, true);

		GameObject go = GameRoot.AddChild(prefab, pos, Quaternion.identity);
		go.name = prefab.name;
		TreeInvalidator tpi = go.GetComponent<TreeInvalidator>();
		// Trees are invalidated one unit beyond the dug radius, so a radius of 5 becomes 6.
		if (tpi != null) tpi.radius = radius + 1f;
		return go;
	}
}
