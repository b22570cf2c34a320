/*
 * Binds one list row to a mod, and keeps the mod's enabled flag and its saved preference in step
 * with the row's toggle.
 */
using UnityEngine;

public class UIModItem : MonoBehaviour
{
	public UILabel label;
	public UIToggle toggle;
	[System.NonSerialized] GlobalManager.Mod mMod;

	internal void SetMod (GlobalManager.Mod mod)
	{
		mMod = mod;
		// The saved value is an int under "Mod: " plus the mod name, where 1 means enabled; a
		// missing entry defaults to disabled.
		mMod.isEnabled = (PlayerPrefs.GetInt("Mod: " + mod.name, 0) == 1);
		label.text = mod.name;
		toggle.value = mod.isEnabled;
	}

	void Start ()
	{
		EventDelegate.Add(toggle.onChange, delegate ()
		{
			// Toggle changes before SetMod has run are ignored.
			if (mMod != null)
			{
				mMod.isEnabled = toggle.value;
				PlayerPrefs.SetInt("Mod: " + mMod.name, toggle.value ? 1 : 0);
			}
		});
	}
}
