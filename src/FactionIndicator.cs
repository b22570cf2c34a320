using UnityEngine;

/// <summary>
/// Shows a faction-based highlight circle on units in combat.
/// </summary>

[RequireComponent(typeof(Renderer))]
public class FactionIndicator : MonoBehaviour
{
	Transform mTrans;
	GameUnit mUnit;
	GameAirShip mAir;
	Renderer mRen;
	int mStage = 0;
	int mFactionID = -1;

	void Start ()
	{
		mTrans = transform;
		mRen = renderer;
		mUnit = GetComponentInParent<GameUnit>();
		mAir = mUnit as GameAirShip;

		if (mUnit != null)
		{
			mRen.enabled = false;

			// Update the faction ID
			mFactionID = mUnit.factionID;

			// Update the color
			Color c = GameConfig.GetFactionColor(mFactionID);
			c.a = 0f;
			mRen.material.color = c;
		}
		else
		{
			Debug.LogError(NGUITools.GetHierarchy(gameObject) + " has no Game Unit!", this);
			enabled = false;
		}
	}

	void Update ()
	{
		// We only want the indicator to show up on the flat ground, not on terrain obstruction
		Vector3 pos = mTrans.position;
		pos.y = 0f;
		mTrans.position = pos;

		// Update the color if needed
		if (mFactionID != mUnit.factionID)
		{
			mFactionID = mUnit.factionID;
			TweenColor.Begin(gameObject, 0.5f, GameConfig.GetFactionColor(mFactionID));
		}

		if (mUnit.isActive && mUnit.isInCombat)
		{
			if (mStage != 1)
			{
				mStage = 1;
				mRen.enabled = true;
				TweenAlpha.Begin(gameObject, 0.25f, 1f);
			}
		}
		else if (mAir != null && mAir.isFlying)
		{
			if (mStage != 2)
			{
				mStage = 2;
				mRen.enabled = true;
				TweenAlpha.Begin(gameObject, 0.25f, 0.35f);
			}
		}
		else if (mStage != 0)
		{
			mStage = 0;
			TweenAlpha.Begin(gameObject, 0.25f, 0f).SetOnFinished(delegate()
			{
				mRen.enabled = (mStage != 0);
			});
		}
	}
}
