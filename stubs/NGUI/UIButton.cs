// Stand-in for NGUI's UIButton (NGUI can't be had here): written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A clickable button: on click (while enabled) it runs its onClick delegates. Disabling it disables its collider too,
/// so the pointer no longer reaches the object.
/// </summary>

public class UIButton : UIButtonColor
{
	/// <summary>
	/// The button whose onClick is running.
	/// </summary>

	static public UIButton current;

	/// <summary>
	/// Delegates run on click.
	/// </summary>

	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] bool mIsEnabled = true;

	/// <summary>
	/// Whether the button can be clicked (the component and its collider enabled).
	/// </summary>

	public override bool isEnabled
	{
		get
		{
			if (!enabled || !mIsEnabled) return false;
			// Only a 3D collider counts here; NGUI also checks Collider2D.
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			mIsEnabled = value;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected virtual void OnClick ()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
	}
}
