// Stand-in for TNet's TNBehaviour (TNet can't be had here): a small working replacement written from the game's calls.
using UnityEngine;

/// <summary>
/// Base of the game's networked scripts: gives them their TNObject (on the object or a parent; added if missing).
/// </summary>

[RequireComponent(typeof(TNObject))]
public abstract class TNBehaviour : MonoBehaviour
{
	TNObject mTNO;

	/// <summary>
	/// The networked object this script belongs to.
	/// </summary>

	public TNObject tno
	{
		get
		{
			if (mTNO == null)
			{
				mTNO = GetComponentInParent<TNObject>();
				if (mTNO == null) mTNO = gameObject.AddComponent<TNObject>();
			}
			return mTNO;
		}
	}

	/// <summary>
	/// Make sure the networked object exists once the script is enabled.
	/// </summary>

	protected virtual void OnEnable ()
	{
		if (mTNO == null) mTNO = GetComponentInParent<TNObject>();
	}

	/// <summary>
	/// Destroy the networked object everywhere.
	/// </summary>

	public virtual void DestroySelf () { tno.DestroySelf(); }
}
