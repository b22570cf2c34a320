using UnityEngine;

/// <summary>
/// Script attached to the dummy player object.
/// When in a channel, the dummy objest creates an instance of a network-controlled player.
/// The level "knows" about this object, and its properties can be changed in the editor.
/// </summary>

public class CreatePlayer : MonoBehaviour
{
	System.Collections.IEnumerator Start ()
	{
		while (TNManager.isJoiningChannel) yield return null;
		TNManager.Create("Prefabs/Player");
		Destroy(gameObject);
	}
}
