/*
 * Fades this renderer in while the local player's ship is near the parent unit, out of combat and
 * able to capture it, and fades it out otherwise. Each change also shows or hides the capture tip.
 * Start turns the script off when there is no parent unit with a Capturable, so Update can rely on
 * both.
 */
using UnityEngine;

/// <summary>
/// Script attached to capture indicators.
/// </summary>

[RequireComponent(typeof(Renderer))]
public class CaptureIndicator : MonoBehaviour
{
	Transform mTrans;
	GameUnit mUnit;
	Capturable mCap;
	Renderer mRen;
	bool mVisible;

	void Start ()
	{
		mTrans = transform;
		mRen = renderer;
		mUnit = GetComponentInParent<GameUnit>();
		mCap = (mUnit != null) ? mUnit.GetComponent<Capturable>() : null;

		if (mUnit != null && mCap != null)
		{
			mVisible = false;
			mRen.enabled = mVisible;
			Color c = mRen.material.color;
			c.a = 0f;
			mRen.material.color = c;
		}
		else
		{
			Debug.LogError(NGUITools.GetHierarchy(gameObject) + " can't be captured!", this);
			enabled = false;
		}
	}

	void Update ()
	{
		Vector3 pos = mTrans.position;
		pos.y = 0f;
		mTrans.position = pos;

		GameShip ship = MyPlayer.ship;

		if (ship != null && !ship.isInCombat && mUnit.InProximityTo(ship) && mCap.CanBeCapturedBy(ship.factionID))
		{
			if (!mVisible)
			{
				mVisible = true;
				mRen.enabled = true;
				TweenAlpha.Begin(gameObject, 0.25f, 1f);
				UIProTip.Show((int)GameProtips.AllTips.CaptureVillage);
			}
		}
		else if (mVisible)
		{
			mVisible = false;
			// The renderer stays on until the fade-out ends. The callback reads mVisible, so a
			// fade-in that starts mid-fade leaves the renderer enabled.
			TweenAlpha.Begin(gameObject, 0.25f, 0f).SetOnFinished(delegate() { mRen.enabled = mVisible; });
			UIProTip.Hide((int)GameProtips.AllTips.CaptureVillage, ship != null && mUnit.factionID == MyPlayer.activeFaction);
		}
	}
}
