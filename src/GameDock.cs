using UnityEngine;
using TNet;

/// <summary>
/// A simple script that marks where the ship should dock and spawn player ship when it returns.
/// </summary>

public class GameDock : MonoBehaviour
{
	/// <summary>
	/// Tracks one ship and how many of its colliders are currently inside the dock trigger.
	/// </summary>
	class Entry
	{
		public Ship ship;
		public int counter;
	}

	public Transform pieceRoot;
	public Transform respawnRoot;
	public Transform terrainModifier;

	Transform mRespawn;
	GameTown mTown;
	List<Entry> mShips = new List<Entry>();
	AudioSource mAudio;
	float mUnblockTime = -1f;
	bool mIsDay = true;

	public GameTown town { get { if (mTown == null) mTown = GetComponentInParent<GameTown>(); return mTown; } }

	public bool isBlocked
	{
		get
		{
			// Blocked for one second after being set, while any ship is docked, or while any
			// GameShip is within 5 units of the respawn point.
			if (Time.time < mUnblockTime || mShips.size > 0) return true;

			Vector3 pos = respawn.position;
			// Squared distance, so the blocking radius is 5 units.
			float maxSqrDist = 25f;

			for (int i = 0; i < GameUnit.list.size; ++i)
			{
				GameShip ship = GameUnit.list[i] as GameShip;
				if (ship != null && (ship.position - pos).sqrMagnitude < maxSqrDist)
					return true;
			}
			return false;
		}
		set
		{
			// Setting true blocks the dock for one second; setting false clears only that timer.
			if (value) mUnblockTime = Time.time + 1f;
			else mUnblockTime = -1f;
		}
	}

	public int shipCount { get { return mShips.size; } }

	/// <summary>
	/// Get the respawn/dock position. Finds the largest respawn piece.
	/// </summary>

	public Transform respawn
	{
		get
		{
			if (mRespawn == null)
			{
				int size = town.townSize;
				Transform tr = respawnRoot;
				int bestSize = -1;

				for (int i = 0; i < tr.childCount; ++i)
				{
					Transform child = tr.GetChild(i);
					int val;

					// Child names are read as sizes, and names that are not numbers are skipped.
					// The largest size that does not exceed the town size wins, so children "1",
					// "3" and "5" in a town of size 4 pick "3". If none fit, the result stays null
					// and the search runs again on the next access.
					if (int.TryParse(child.name, out val) && size >= val && bestSize < val)
					{
						bestSize = val;
						mRespawn = child;
					}
				}
			}
			return mRespawn;
		}
	}

	public Vector3 respawnPos
	{
		get
		{
			// Reading respawn fills mRespawn, so the cached field is valid here.
			if (respawn != null) return mRespawn.position;
			Debug.LogWarning("Respawn not set", this);
			// Falls back to 7 units ahead of the dock.
			return transform.position + (transform.rotation * Vector3.forward * 7f);
		}
	}

	public float respawnAngle
	{
		get
		{
			if (respawn != null) return mRespawn.rotation.eulerAngles.y;
			Debug.LogWarning("Respawn not set", this);
			return transform.rotation.eulerAngles.y + 90f;
		}
	}

	/// <summary>
	/// Add the specified ship to the dock.
	/// </summary>

	public void AddShip (GameShip ship)
	{
		// An existing entry keeps its counter, unlike a trigger entry, which increments it.
		if (!HasShip(ship))
		{
			Entry ent = new Entry();
			ent.ship = ship;
			ent.counter = 1;
			mShips.Add(ent);
		}
	}

	/// <summary>
	/// Does this dock have the specified ship?
	/// </summary>

	public bool HasShip (GameUnit ship)
	{
		for (int i = 0; i < mShips.size; ++i)
			if (mShips[i].ship == ship)
				return true;
		return false;
	}

	/// <summary>
	/// Set the size of the dock based on the town's size.
	/// </summary>

	public void SetSize (int size)
	{
		Transform tr = pieceRoot;

		for (int i = 0; i < tr.childCount; ++i)
		{
			Transform t = tr.GetChild(i);
			int val;
			// Only numerically named pieces are toggled. A piece stays active while its number is
			// at most the size.
			if (int.TryParse(t.name, out val)) t.gameObject.SetActive(val <= size);
		}

		// Clears the cached respawn so the next access picks one for the new size.
		mRespawn = null;

		// We changed the mesh filters, so the mesh collider needs to be updated.
		MergeMeshes mm = pieceRoot.GetComponent<MergeMeshes>();
		if (mm != null) mm.Merge(true);
	}

	void Awake ()
	{
		// Disable all colliders and objects. They will be enabled once the castle appears.
		Collider[] cols = GetComponentsInChildren<Collider>();
		for (int i = 0; i < cols.Length; ++i) cols[i].enabled = false;

		Transform tr = pieceRoot;
		for (int i = 0; i < tr.childCount; ++i)
		{
			Transform child = tr.GetChild(i);
			child.gameObject.SetActive(false);
		}
	}

	public void ModifyTerrain()
	{
		if (terrainModifier != null)
		{
			ZoneCreator.FlattenTerrain(terrainModifier.position, 0f, 5f, -2f, true, true, false);
		}
	}

	public void Activate ()
	{
		Collider[] cols = GetComponentsInChildren<Collider>();
		for (int i = 0; i < cols.Length; ++i) cols[i].enabled = true;
	}

	void OnTriggerEnter (Collider col)
	{
		GameShip ship = NGUITools.FindInParents<GameShip>(col.gameObject);

		if (ship != null)
		{
			if (!ship.isActive) return;

			bool unlock = true;
			GameConfig.Reaction rs = MyPlayer.GetReaction(town);
			bool houseSkill = (rs != GameConfig.Reaction.Hostile && MyPlayer.GetReputationRank(town.factionID) > -1);

			if (ship == MyPlayer.myShip)
			{
				if (houseSkill)
				{
					UIProTip.Show(3, "Skill - House", 0);
				}
				else
				{
					// The player's own ship only counts as docked when the town is not hostile and
					// the reputation rank is at least zero.
					unlock = false;
				}
			}

			if (unlock) ship.dockedTown = town;

			if (ship == MyPlayer.myShip && MyPlayer.target == town)
			{
				MyPlayer.target = null;
			}

			// Increment the count for this ship
			for (int i = 0; i < mShips.size; ++i)
			{
				Entry ent = mShips[i];

				if (ent.ship == ship)
				{
					++ent.counter;
					// A ship that is already counted returns here, so the welcome logic runs only
					// for its first collider.
					return;
				}
			}

			Entry ent2 = new Entry();
			ent2.ship = ship;
			ent2.counter = 1;
			mShips.Add(ent2);

			// Play the welcome sound only to the ship that owns this player
			if (MyPlayer.myShip != null && MyPlayer.myShip == ship)
			{
				if (houseSkill)
				{
					PlayAmbiance(2f);
					NGUITools.PlaySound(GameAudio.instance.dock, 0.25f, 1f);

					town.hudText.AddLocalized("Town Welcome", Color.white, 3f);

					MyPlayer.respawnTown = town;
				}
				else if (rs == GameConfig.Reaction.Hostile)
				{
					List<GameUnit> list = town.sightRangeList;

					if (town.friendsNearby)
					{
						for (int i = 0; i < list.size; ++i)
						{
							GameUnit unit = list[i];

							if (GameConfig.GetReaction(unit.factionID, town.factionID) == GameConfig.Reaction.Friendly)
							{
								unit.forceVisibleOnMap = Time.time + 5f;
								MyPlayer.target = unit;
								string text = Localization.Format("Protected town", unit.name);
								UIStatusBar.Show(text);
								break;
							}
						}
					}
				}
			}
		}
	}

	void PlayAmbiance (float transitionTime)
	{
		// This always clears mAudio, so a new source is created and the old one fades out
		// alongside it.
		StopAmbiance(transitionTime);

		if (mAudio == null)
		{
			Transform follow = (MyPlayer.myShip != null) ? MyPlayer.myShip.transform : transform;
			mAudio = GameTools.PlaySound(GameSun.isNightTime ? GameAudio.instance.shoreAmbianceNight : GameAudio.instance.shoreAmbianceDay,
				0f,		// volume
				1f,		// pitch
				follow.position, true, 128);

			// Nothing happens if audio was muted
			if (mAudio == null) return;

			GameObject go = mAudio.gameObject;
			FollowTarget ft = go.AddComponent<FollowTarget>();
			ft.target = follow;
			mAudio.maxDistance = 20f;
			TweenVolume.Begin(go, transitionTime, NGUITools.soundVolume);
		}
	}

	void StopAmbiance (float transitionTime)
	{
		if (mAudio)
		{
			GameObject go = mAudio.gameObject;
			TweenVolume.Begin(go, transitionTime, 0f);
			Destroy(go, transitionTime);
			mAudio = null;
		}
	}

	void Update ()
	{
		// Remove destroyed ships from the list
		for (int i = 0; i < mShips.size; )
		{
			Ship ship = mShips[i].ship;

			// The implicit bool check also catches ships whose objects were destroyed.
			if (!ship || !ship.isActive)
			{
				mShips.RemoveAt(i);

				// If the docked ship was destroyed, hide the town window
				if (MyPlayer.myShip == null)
					UIGameWindow.ShowTownUI(null);
			}
			else ++i;
		}

		// Switch the ambient sound between day and night, and stop it if there are no ships nearby.
		if (mAudio != null)
		{
			bool day = !GameSun.isNightTime;

			// When day turns to night or back, the ambience cross-fades to the matching clip over
			// four seconds.
			if (mIsDay != day)
			{
				mIsDay = day;
				PlayAmbiance(4f);
			}
			else if (mShips.size == 0)
			{
				StopAmbiance(1f);
			}
		}
	}

	void OnTriggerExit (Collider col)
	{
		Ship ship = NGUITools.FindInParents<Ship>(col.gameObject);

		if (ship != null)
		{
			for (int i = 0; i < mShips.size; ++i)
			{
				Entry ent = mShips[i];
				if (ent.ship == ship)
				{
					// There may be multiple colliders triggering this dock, so count that in order to undock accordingly
					if (--ent.counter == 0)
					{
						GameTown town0 = town;
						mShips.RemoveAt(i);
						ship.dockedTown = null;

						if (MyPlayer.myShip == ship && town0.factionID == ship.factionID)
						{
							StopAmbiance(2f);
							town0.hudText.AddLocalized("Town Farewell", Color.white, 3f);
						}
					}
					break;
				}
			}
		}
	}
}
