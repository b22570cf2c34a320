using UnityEngine;
using TNet;

/// <summary>
/// Dummy script attached to RCC prefabs. Sole purpose of dummy scripts is to make it possible to
/// keep RCC in the registry, without actually needing to access them.
/// </summary>

public class DummyRCC : TNBehaviour
{
	System.Collections.IEnumerator Start ()
	{
		while (TNManager.isJoiningChannel) yield return null;
		// Waits for the join to finish, then only the owner removes the object.
		if (tno.isMine) DestroySelf();
	}

	/// <summary>
	/// Keeps RCC IDs 15 and 16 registered; each returns the prefab wrapped in a dynamic root.
	/// </summary>
	[RCC(15)] protected static GameObject CreateItemLoot (GameObject go, Vector3 pos, Vector3 euler, PlayerItem item) { return Drararix.DynamicRoot.Create(go); }
	[RCC(16)] protected static GameObject CreateResourceLoot (GameObject go, Vector3 pos, Vector3 euler, NamedInt[] resources) { return Drararix.DynamicRoot.Create(go); }
}
