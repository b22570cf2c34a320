using UnityEngine;
using TNet;

/// <summary>
/// Point on a ship that the camera can follow. The camera follows the player's own ship while it's afloat;
/// the observer picks another target otherwise.
/// </summary>

public class ShipCameraTarget : MonoBehaviour
{
	/// <summary>
	/// All active camera targets.
	/// </summary>

	static public List<ShipCameraTarget> list = new List<ShipCameraTarget>();

	/// <summary>
	/// The ship the camera is following.
	/// </summary>

	static public GameShip target;

	/// <summary>
	/// Ship this camera target belongs to.
	/// </summary>

	[System.NonSerialized] public GameShip ship;

	/// <summary>
	/// Camera target of the player's own ship, if it's afloat.
	/// </summary>

	static public ShipCameraTarget current
	{
		get
		{
			GameShip s = MyPlayer.myShip;
			return (s != null && s.isActive) ? Find(s) : null;
		}
	}

	/// <summary>
	/// Find the camera target of the specified ship.
	/// </summary>

	static public ShipCameraTarget Find (GameShip ship)
	{
		if (ship == null) return null;

		for (int i = 0; i < list.size; ++i)
		{
			ShipCameraTarget t = list[i];
			if (t != null && t.ship == ship) return t;
		}
		return null;
	}

	void Awake () { ship = GetComponentInParent<GameShip>(); }

	void OnEnable () { list.Add(this); }

	void OnDisable ()
	{
		list.Remove(this);
		if (target == ship) target = null;
	}

	void Update ()
	{
		if (ship != null && ship == MyPlayer.myShip && ship.isActive) target = ship;
	}
}
