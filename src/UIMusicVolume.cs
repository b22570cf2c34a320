/*
 * Starts the slider at the global music volume and writes each slider change back to it.
 */
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public class UIMusicVolume : MonoBehaviour
{
	UISlider mSlider;

	void Awake ()
	{
		mSlider = GetComponent<UISlider>();
		mSlider.value = GameMusic.globalVolume;
		EventDelegate.Add(mSlider.onChange, OnChange);
	}

	void OnChange () { GameMusic.globalVolume = UIProgressBar.current.value; }
}
