using UnityEngine;

public class MouseControl : MonoBehaviour
{
	private void Awake()
	{
		// The preference is stored as an int, and a missing key defaults to 1, so mouse control
		// starts enabled; the static flag is shared by all instances.
		MouseControl.allowed = (PlayerPrefs.GetInt("MouseControl", 1) == 1);
		this.toggle.value = MouseControl.allowed;
		EventDelegate.Set(this.toggle.onChange, new EventDelegate.Callback(this.SetMouseControl));
		UICamera.onPress += new UICamera.BoolDelegate(this.OnMyPress);
	}

	private void SetMouseControl()
	{
		MouseControl.allowed = UIToggle.current.value;
		PlayerPrefs.SetInt("MouseControl", (!MouseControl.allowed) ? 0 : 1);
	}

	private void OnDestroy()
	{
		UICamera.onPress = null;
	}

	private void OnMyPress(GameObject go, bool isPressed)
	{
		// Only the first press is tracked, so a second finger cannot take over steering.
		if (isPressed && this.mPressed)
		{
			return;
		}
		if (isPressed && UICamera.isOverUI)
		{
			return;
		}
		int currentTouchID = UICamera.currentTouchID;
		// A release counts only when it comes from the same touch ID that started the press.
		if (this.mPressed != isPressed && (isPressed || this.mTouchID == currentTouchID) && MouseControl.allowed && !UICamera.isOverUI)
		{
			this.mPressed = isPressed;
			GameShip ship = MyPlayer.ship;

			if (ship != null && ship is GameAirShip)
			{
				GameAirShip vehicle = ship as GameAirShip;
				float y = vehicle.position.y;
				// This is a horizontal plane at the airship's height: for y = 12 it is the plane y
				// = 12, so clicks map to the ship's altitude.
				this.mPlane = new Plane(Vector3.up, -y);
			}
			else
			{
				this.mPlane = new Plane(Vector3.up, 0f);
			}
			if (this.mPressed)
			{
				this.mTouchID = currentTouchID;
				if (GameSkill.activeSkill != null && go != null && (go.GetComponent<GameUnit>() == null || go.GetComponent<GameTarget>() == null))
				{
					// Steering is delayed 0.35 s, because Update only steers once mStart is
					// earlier than Time.time.
					this.mStart = Time.time + 0.35f;
				}
			}
		}
	}

	private void Update()
	{
		UICamera.MouseOrTouch mouseOrTouch = null;
		if (this.mPressed)
		{
			mouseOrTouch = UICamera.GetTouch(this.mTouchID, false);
			// Negative IDs are mouse buttons, and -mTouchID-1 maps -1 to button 0 and -2 to button
			// 1.
			if (mouseOrTouch == null || (this.mTouchID < 0 && !Input.GetMouseButton(-this.mTouchID - 1)))
			{
				this.mPressed = false;
			}
		}
		GameShip ship = MyPlayer.ship;

		if (ship == null)
		{
			MouseControl.isActive = false;
			this.mPower = 0f;
		}
		else if (MouseControl.allowed && this.mPressed && UICamera.currentScheme != UICamera.ControlScheme.Controller && this.mStart < Time.time && Camera.main)
		{
			MouseControl.isActive = true;
			Ray ray = Camera.main.ScreenPointToRay(mouseOrTouch.pos);
			float dist;
			if (this.mPlane.Raycast(ray, out dist))
			{
				// The right button only turns the ship and cuts engine power.
				if (this.mTouchID == -2)
				{
					ship.SteerTowards(ray.GetPoint(dist));
					ship.baseEnginePower = 0f;
				}
				else
				{
					ship.SteerAndMoveTowards(ray.GetPoint(dist), true);
				}
			}
			float targetPower = ship.baseEnginePower;
			if (targetPower > 0.9f)
			{
				targetPower = 1f;
			}
			// Power ramps at 2 units per second, so going from 0 to 1 takes 0.5 s.
			this.mPower = Mathf.MoveTowards(this.mPower, targetPower, Time.deltaTime * 2f);
			ship.baseEnginePower = this.mPower;
			if (targetPower == 0f && this.mTouchID != -1 && this.mPower < 0.01f)
			{
				ship.brake = true;
			}
		}
		else
		{
			MouseControl.isActive = false;
			// Tracking the ship's own power makes the next press ramp from the current value.
			this.mPower = ship.baseEnginePower;
		}
	}

	public static bool allowed = true;

	public static bool isActive;

	public UIToggle toggle;

	private Plane mPlane;

	private int mTouchID;

	private float mPower;

	private float mStart;

	private bool mPressed;
}
