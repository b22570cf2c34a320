/*
 * Each frame shows the camera target's speed times ten, rounded. It reads a Vehicle found up the
 * target's hierarchy, or else the target's own rigidbody. With neither, the label keeps its last
 * text.
 */
using UnityEngine;
using Drararix;

/// <summary>
/// Display the player's ship's horizontal speed.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIPlayerSpeed : MonoBehaviour
{
	UILabel mLbl;

	void Awake () { mLbl = GetComponent<UILabel>(); }

	void Update ()
	{
		if (ShipCameraTarget.target != null)
		{
			Vehicle mover = ShipCameraTarget.target.transform.GetComponentInParent<Vehicle>();

			if (mover != null)
			{
				mLbl.text = Mathf.RoundToInt(mover.currentSpeed * 10f).ToString();
			}
			else
			{
				Rigidbody rb = ShipCameraTarget.target.rigidbody;

				if (rb != null)
				{
					Vector3 v = rb.velocity;
					// Vertical velocity is dropped, so velocity (3, 5, 4) shows 50.
					v.y = 0f;
					mLbl.text = Mathf.RoundToInt(v.magnitude * 10f).ToString();
				}
			}
		}
	}
}
