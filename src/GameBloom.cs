using UnityEngine;

/// <summary>
/// Enables the bloom effect only at high graphics quality levels.
/// </summary>

public class GameBloom : MonoBehaviour
{
	Bloom mBloom;

	void OnEnable ()
	{
		mBloom = GetComponent<Bloom>();
		GraphicsQuality.onChange += OnChange;
	}

	void OnDisable ()
	{
		GraphicsQuality.onChange -= OnChange;
	}

	void Start ()
	{
		OnChange(GraphicsQuality.level);
	}

	void OnChange (float level)
	{
		if (mBloom != null) mBloom.enabled = (level > 0.8f);
	}
}
