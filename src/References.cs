using UnityEngine;

/// <summary>
/// Scene-wide references to shared assets, set up in the scene and reached through the instance.
/// </summary>

public class References : MonoBehaviour
{
	static public References instance;

	/// <summary>
	/// Texture used by buildings under construction.
	/// </summary>

	public Texture2D planksTexture;

	/// <summary>
	/// Prefabs used for floating loot, one of which is picked at random.
	/// </summary>

	public GameObject[] floatingLootPrefabs;

	void Awake () { instance = this; }

	void OnDestroy () { if (instance == this) instance = null; }
}
