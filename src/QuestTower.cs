/*
 * Looks up the source town at init; IsClose compares a squared distance against 22 squared,
 * avoiding a square root.
 */
using UnityEngine;
using TNet;

public class QuestTower : Quest
{
	GameTown mTown;
	public const float maxDistance = 22f;

	protected override void OnInit ()
	{
		mTown = GameTown.Find(source);
	}

	public bool IsClose (Vector3 pos)
	{
		return mTown != null && GameTools.GetFlatSqrDistance(mTown.position, pos) < maxDistance * maxDistance;
	}
}
